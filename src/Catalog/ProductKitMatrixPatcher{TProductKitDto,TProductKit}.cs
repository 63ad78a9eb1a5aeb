/*
 * Stores each product kit's configuration as JSON on the bundle. For every item it builds a
 * BundleConfigurationService from the source DTO and writes the service's JSON output into the
 * bundle's ProductKitToVariationMapJson property.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductKitMatrixPatcher<TProductKitDto, TProductKit>
        : IPatcher<TProductKitDto, ProductKitToSave<TProductKit>>
        where TProductKitDto : IProductKitDto
        where TProductKit : BundleContent, IBundleConfiguration
    {
        public IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> Patch(ImportContext context, IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            // Select defers the work. Each item is patched and timed as a profiling step only when
            // the result is enumerated, and each enumeration does the work again. The same item
            // instance comes back with its bundle changed.
            return transformedItems.Select(item => profilingItem.MonitorStep(() =>
            {
                var bundleConfigurationService = new BundleConfigurationService(item.Source);

                item.Target.Bundle.ProductKitToVariationMapJson = bundleConfigurationService.ToJson();

                return item;
            }));
        }
    }
}
