/*
 * Copies each incoming product kit's name onto the DisplayName of the bundle built for it, leaving
 * the rest of the transformed item as it was.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using System;
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductKitDisplayNamePatcher<TProductKitDto, TProductKit> : IPatcher<TProductKitDto, ProductKitToSave<TProductKit>>
        where TProductKitDto : IProductKitDto
        where TProductKit : BundleContent, IBundleConfiguration
    {
        public IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> Patch(ImportContext context, IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            foreach (var item in transformedItems)
            {
                // The bundle is changed in place and the same item is yielded. Because this is an
                // iterator, the change and the null check above run only when the result is
                // enumerated.
                yield return profilingItem.MonitorStep(() =>
                {
                    item.Target.Bundle.DisplayName = item.Source.ProductKitName;
                    return item;
                });
            }
        }
    }
}
