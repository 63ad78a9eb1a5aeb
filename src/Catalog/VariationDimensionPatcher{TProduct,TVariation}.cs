/*
 * Adjusts the variations of each transformed product from their source records. Each record is
 * matched to a target variation by resolved code, and the pair is handed to PatchVariation. Patch
 * is lazy: items are patched one at a time as the caller enumerates, each step is wrapped in the
 * profiling item, and the same item instance is yielded back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;

namespace Prinerio.Storefront.Connector.Catalog
{
    public partial class VariationDimensionPatcher<TProduct, TVariation> : IPatcher<ProductDto, ProductToSave<TProduct, TVariation>>
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        private readonly IVariationCodeResolver _variationCodeResolver;

        /// <summary>
        /// Maps each of the four dimension names to the VariationDto field it is read from.
        /// </summary>
        private readonly IDictionary<string, Func<VariationDto, string>> _properties =
            new Dictionary<string, Func<VariationDto, string>>
            {
                {"Color", v => v.Color},
                {"Size", v => v.Size},
                {"Style", v => v.Style},
                {"Configuration", v => v.Configuration}
            };

        public VariationDimensionPatcher(IVariationCodeResolver variationCodeResolver)
        {
            if (variationCodeResolver == null)
            {
                throw new ArgumentNullException("variationCodeResolver");
            }
            _variationCodeResolver = variationCodeResolver;
        }

        /// <summary>
        /// Because this is an iterator, the null check and all patching wait until enumeration
        /// begins; enumerating twice patches each item twice.
        /// </summary>
        public IEnumerable<TransformedItem<ProductDto, ProductToSave<TProduct, TVariation>>> Patch(
            ImportContext context, 
            IEnumerable<TransformedItem<ProductDto, ProductToSave<TProduct, TVariation>>> transformedItems,
            IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new ArgumentNullException("transformedItems");
            }

            foreach (TransformedItem<ProductDto, ProductToSave<TProduct, TVariation>> item in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    PatchItem(item);
                    return item;
                });
            }
        }

        private void PatchItem(TransformedItem<ProductDto, ProductToSave<TProduct, TVariation>> item)
        {
            // Case-insensitive code index; duplicate codes under that comparison make ToDictionary
            // throw.
            var variationsById = item.Target.Variations.ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase);
            foreach (var variationDto in item.Source.Variations)
            {
                // Records with no matching target variation are ignored, so nothing new is created
                // here.
                TVariation variation = variationsById.GetValueOrDefault(_variationCodeResolver.ResolveCode(variationDto.DistinctProductVariantId));
                if (variation != null)
                {
                    PatchVariation(variation, variationDto);
                }
            }
        }
    }
}
