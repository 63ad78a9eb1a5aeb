/*
 * Applies the base auto-mapping of default variation properties to each variation already built
 * for a product. PatchItem indexes the built variations by code, ignoring case, turns each source
 * variant id into a code with the variation code resolver, and maps only when a matching variation
 * exists. Source variants with no built variation are skipped.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer.Commerce.Catalog.ContentTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class VariationAutoMappingPatcher<TProductDto, TProduct, TVariation> : AutoMappingBasePatcher<TProductDto, ProductToSave<TProduct, TVariation>>
    where TProductDto : IProductDto
    where TProduct : ProductContent
    where TVariation : VariationContent
    {
        private readonly IVariationCodeResolver _variationCodeResolver;

        public VariationAutoMappingPatcher(IVariationCodeResolver variationCodeResolver, IEnumerable<IPropertyValueConverter> propertyValueConverters) : base(propertyValueConverters)
        {
            if (variationCodeResolver == null)
            {
                throw new ArgumentNullException(nameof(variationCodeResolver));
            }

            _variationCodeResolver = variationCodeResolver;
        }

        protected override void PatchItem(TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>> item)
        {
            // ToDictionary throws ArgumentException if two built variations have codes that differ
            // only in case.
            var targetVariationsByCode = item.Target.Variations.ToDictionary(v => v.Code, StringComparer.OrdinalIgnoreCase);

            foreach (var sourceVariation in item.Source.Variations)
            {
                TVariation targetVariation = targetVariationsByCode.GetValueOrDefault(_variationCodeResolver.ResolveCode(sourceVariation.DistinctProductVariantId));
                if (targetVariation != null)
                {
                    Map(sourceVariation.DefaultProductVariationProperties, targetVariation);
                }
            }
        }
    }
}
