/*
 * Serializes each product kit's source configuration to JSON and stores it on the target bundle.
 * The JSON goes into the bundle's kit-to-variation map property so that it is saved with the
 * bundle.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductKitMatrixPatcher<TProductKit> : IPatcher<ProductKitDto, ProductKitToSave<TProductKit>> where TProductKit : BundleContent, IBundleConfiguration
    {
        public IEnumerable<TransformedItem<ProductKitDto, ProductKitToSave<TProductKit>>> Patch(ImportContext context, IEnumerable<TransformedItem<ProductKitDto, ProductKitToSave<TProductKit>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            // Select is lazy, so the bundles are changed and profiled only as the caller
            // enumerates the result. Each item is returned as the same instance, with its bundle
            // updated.
            return transformedItems.Select(item => profilingItem.MonitorStep(() =>
            {
                var service = new BundleConfigurationService(item.Source);
                item.Target.Bundle.ProductKitToVariationMapJson = service.ToJson();

                return item;
            }));
        }
    }
}
