using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    /// <summary>
    /// Patches ProductToSaves' VariationName based on the variation's VariantId.
    /// </summary>
    /// <typeparam name="TProduct">The product type.</typeparam>
    /// <typeparam name="TVariation">The variation type.</typeparam>
    public class VariationNamePatcher<TProduct, TVariation> : IPatcher<ProductDto, ProductToSave<TProduct, TVariation>>
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        private readonly IVariationCodeResolver _variationResolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="VariationNamePatcher{TProduct, TVariation}"/> class.
        /// </summary>
        /// <param name="variationResolver">Variation code resolver.</param>
        /// <exception cref="ArgumentNullException">Thrown if <see cref="variationResolver"/> is null.</exception>
        public VariationNamePatcher(IVariationCodeResolver variationResolver)
        {
            if (variationResolver == null)
            {
                throw new ArgumentNullException("variationResolver");
            }

            _variationResolver = variationResolver;
        }

        /// <summary>
        /// Patches the provided items.
        /// </summary>
        /// <param name="context">Import context.</param>
        /// <param name="transformedItems">The item that have been transformed.</param>
        /// <param name="profilingItem">The profiling item.</param>
        /// <returns>The patched variations.</returns>
        /// <exception cref="ArgumentNullException">Thrown if transformedItems is null.</exception>
        public IEnumerable<TransformedItem<ProductDto, ProductToSave<TProduct, TVariation>>> Patch(ImportContext context,
            IEnumerable<TransformedItem<ProductDto, ProductToSave<TProduct, TVariation>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            // Patch is an iterator, so this throws on first enumeration, not when Patch is called.
            if (transformedItems == null)
            {
                throw new ArgumentNullException("transformedItems");
            }

            foreach (var item in transformedItems)
            {
                // Each item is patched only when it is enumerated, inside its own profiling step.
                yield return profilingItem.MonitorStep(() =>
                {
                    // Resolved codes of the variations whose Id equals the item's CatalogId, in
                    // source order.
                    var recordIds = item.Source.Variations.Where(x => x.Id == item.CatalogId).Select(x => _variationResolver.ResolveCode(x.DistinctProductVariantId));
                    // Blank codes are dropped before joining, e.g. "A_S" and "B_S" give "A_S,
                    // B_S".
                    string name = string.Join(", ", recordIds.Where(s => !string.IsNullOrWhiteSpace(s)));
                    // Any earlier VariationName is overwritten.
                    item.Item.VariationName = name;

                    return item;
                });
            }
        }
    }
}
