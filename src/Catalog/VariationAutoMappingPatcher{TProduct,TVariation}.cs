/*
 * Copies the default property values of each incoming variation onto the matching variation of a
 * transformed product, using the base patcher's mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class VariationAutoMappingPatcher<TProduct, TVariation> : AutoMappingBasePatcher<ProductDto, ProductToSave<TProduct, TVariation>>
        where TVariation : VariationContent where TProduct : ProductContent
    {
        private readonly IVariationCodeResolver _variationCodeResolver;

        public VariationAutoMappingPatcher(IVariationCodeResolver variationCodeResolver, IEnumerable<IPropertyValueConverter> propertyValueConverters) : base(propertyValueConverters)
        {
            if (variationCodeResolver == null)
            {
                throw new ArgumentNullException("variationCodeResolver");
            }
            _variationCodeResolver = variationCodeResolver;
        }

        protected override void PatchItem(TransformedItem<ProductDto, ProductToSave<TProduct, TVariation>> item)
        {
            // Codes match case-insensitively; ToDictionary throws if two target variations share a
            // code under that comparison.
            var variationsById = item.Target.Variations.ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase);
            // Each DTO is matched by the code resolved from its DistinctProductVariantId, the same
            // key the target variations are indexed by.
            foreach (var variation in item.Source.Variations)
            {
                // Incoming variations whose resolved code has no target variation are skipped
                // rather than created.
                var existingVariation = variationsById.GetValueOrDefault(_variationCodeResolver.ResolveCode(variation.DistinctProductVariantId));
                if (existingVariation == null)
                    continue;
                this.Map(variation.DefaultProductVariationProperties, existingVariation);
            }
        }
    }
}
