/*
 * Patches each transformed product kit in place and passes the same item on, timing each one as a
 * step of the profiling item. The result is lazy: nothing is patched until the caller enumerates
 * it, and each kit is patched as it is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Catalog
{
    public partial class ProductKitAutoMappingPatcher<TProductKit> : IPatcher<ProductKitDto, ProductKitToSave<TProductKit>>
        where TProductKit : BundleContent
    {
        /// <summary>
        /// Copied to an array so the injected sequence is enumerated only once.
        /// </summary>
        private readonly IReadOnlyCollection<IPropertyValueConverter> _propertyValueConverters;

        public ProductKitAutoMappingPatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters)
        {
            if (propertyValueConverters == null)
            {
                throw new ArgumentNullException("propertyValueConverters");
            }
            _propertyValueConverters = propertyValueConverters.ToArray();
        }

        /// <summary>
        /// An iterator method, so the null check below and all patching run only when the result is
        /// enumerated, not when Patch is called.
        /// </summary>
        public IEnumerable<TransformedItem<ProductKitDto, ProductKitToSave<TProductKit>>>
            Patch(
                ImportContext context,
                IEnumerable<TransformedItem<ProductKitDto, ProductKitToSave<TProductKit>>> transformedItems,
                IRuntimeProfilingItem profilingItem)
        {
            // Because of the deferred execution, a null transformedItems throws on the first
            // MoveNext rather than at the call.
            if (transformedItems == null)
            {
                throw new ArgumentNullException("transformedItems");
            }
            foreach (var item in transformedItems)
            {
                yield return
                    profilingItem.MonitorStep(() =>
                    {
                        PatchProductKit(item);
                        // The same instance is returned, so the caller receives the kit already
                        // changed in place.
                        return item;
                    });
            }
        }
    }
}
