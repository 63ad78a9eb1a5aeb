/*
 * Copies the color, size, style and configuration values from each source variation DTO onto the
 * matching built variation content. Patch walks the items lazily, patching each one inside a
 * profiling step and yielding it. Variations are matched by resolving each source variant id to a
 * code and looking it up in a case-insensitive index. A dimension is written only when the target
 * content has a property with that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class VariationDimensionPatcher<TProductDto, TProduct, TVariation> : IPatcher<TProductDto, ProductToSave<TProduct, TVariation>>
        where TProductDto : IProductDto
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        /// <summary>
        /// Maps Episerver property names to the DTO value written into them; adding an entry
        /// extends the set of patched dimensions.
        /// </summary>
        private readonly IDictionary<string, Func<IVariationDto, string>> _properties = new Dictionary<string, Func<IVariationDto, string>>
        {
            { "Color", v => v.Color },
            { "Size", v => v.Size },
            { "Style", v => v.Style },
            { "Configuration", v => v.Configuration }
        };
        private readonly IVariationCodeResolver _variationCodeResolver;

        public VariationDimensionPatcher(IVariationCodeResolver variationCodeResolver)
        {
            if (variationCodeResolver == null)
            {
                throw new ArgumentNullException(nameof(variationCodeResolver));
            }

            _variationCodeResolver = variationCodeResolver;
        }

        public IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> Patch(ImportContext context, IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            // Patch is an iterator, so this check runs only when the result is first enumerated.
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            foreach (var item in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                                                           {
                                                               PatchItem(item);

                                                               return item;

                                                           });
            }
        }

        private void PatchItem(TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>> item)
        {
            // Case-insensitive keys let a resolved code "ab_S1" match a stored code "AB_S1"; codes
            // that differ only in case make ToDictionary throw.
            var targetVariationsByCode = item.Target.Variations.ToDictionary(v => v.Code, StringComparer.OrdinalIgnoreCase);

            foreach (var sourceVariation in item.Source.Variations)
            {
                var targetVariation = targetVariationsByCode.GetValueOrDefault(_variationCodeResolver.ResolveCode(sourceVariation.DistinctProductVariantId));
                if (targetVariation != null)
                {
                    PatchVariation(targetVariation, sourceVariation);
                }
            }
        }
        
        private void PatchVariation(TVariation targetVariation, IVariationDto variation)
        {
            foreach (var property in _properties)
            {
                // The property indexer returns null when the content type lacks that property, so
                // such dimensions are skipped rather than set.
                if (targetVariation.Property[property.Key] != null)
                {
                    // The value is written even when it is null, so a dimension absent from the
                    // DTO clears the stored value.
                    targetVariation.SetValue(property.Key, property.Value(variation));
                }
            }
        }
    }
}
