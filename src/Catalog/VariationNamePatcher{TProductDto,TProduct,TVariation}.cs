/*
 * Sets the display name of each variation in a transformed product from its source variant DTO,
 * and passes each item on. Variations are matched by resolving each source variant's
 * DistinctProductVariantId and comparing it with the variation Code, ignoring case. The variation
 * objects in the item are changed in place, and every item is yielded whether or not any name
 * changed.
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
    public class VariationNamePatcher<TProductDto, TProduct, TVariation> : IPatcher<TProductDto, ProductToSave<TProduct, TVariation>>
        where TProductDto : IProductDto
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        private readonly IVariationCodeResolver _variationResolver;
        private readonly IVariationNameFormatter _variationNameFormatter;

        public VariationNamePatcher(IVariationCodeResolver variationResolver, IVariationNameFormatter variationNameFormatter)
        {
            if (variationResolver == null)
            {
                throw new ArgumentNullException(nameof(variationResolver));
            }

            if (variationNameFormatter == null)
            {
                throw new ArgumentNullException(nameof(variationNameFormatter));
            }

            this._variationResolver = variationResolver;
            this._variationNameFormatter = variationNameFormatter;
        }

        public IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> Patch(ImportContext context, IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            // Patch uses yield, so this check runs only when the result is first enumerated.
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            foreach (var item in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    // A new map is built per item. Two variations whose codes differ only in case
                    // make ToDictionary throw.
                    var variationsMap = item.Target.Variations.ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase);

                    foreach (var sourceVariation in item.Source.Variations)
                    {
                        // A source variant with no matching variation returns null and is skipped.
                        var variation = variationsMap.GetValueOrDefault(_variationResolver.ResolveCode(sourceVariation.DistinctProductVariantId));

                        if (variation != null)
                        {
                            // Sets DisplayName on every matched variation in every language.
                            // ProductTransformer sets Name only when it is empty or in the default
                            // language.
                            variation.DisplayName = this._variationNameFormatter.FormatVariationName(sourceVariation, item.Source);
                        }
                    }

                    // The same item instance is returned, now carrying the updated variation
                    // names.
                    return item;
                });
            }
        }
    }
}
