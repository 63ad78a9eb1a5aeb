/*
 * Fills a Commerce content item's properties from imported property values and runs a per-item
 * patch step over a stream of transformed items. Subclasses supply PatchItem and may call Map from
 * it. Patch wraps each call in a profiling step and hands the same item back, so patching changes
 * items in place as the caller enumerates the result.
 */
using EPiServer.Core;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
    public abstract class AutoMappingBasePatcher<TSource, TTarget> : IPatcher<TSource, TTarget>
    {
        public readonly IReadOnlyCollection<IPropertyValueConverter> PropertyValueConverters;

        protected abstract void PatchItem(TransformedItem<TSource, TTarget> item);

        protected AutoMappingBasePatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters)
        {
            if (propertyValueConverters == null)
            {
                throw new System.ArgumentNullException(nameof(propertyValueConverters));
            }

            // Copied once into an array, so a later change to the passed sequence does not alter
            // which converters Map tries.
            PropertyValueConverters = propertyValueConverters.ToArray();
        }

        public IEnumerable<TransformedItem<TSource, TTarget>> Patch(ImportContext context, IEnumerable<TransformedItem<TSource, TTarget>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new System.ArgumentNullException(nameof(transformedItems));
            }

            // Patch is an iterator, so the null check above and every PatchItem call run only when
            // the result is enumerated.
            foreach (var item in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    PatchItem(item);
                    return item;
                });
            }
        }

        protected void Map(IEnumerable<IPropertyDto> properties, ContentData target)
        {
            foreach (var property in properties)
            {
                var epiProperty = target.Property[property.KeyName];
                if (epiProperty == null)
                {
                    continue;
                }

                // The first converter in injection order that accepts this pair wins. A property
                // the target lacks, or that no converter accepts, is left unchanged.
                var converter = PropertyValueConverters.FirstOrDefault(x => x.CanConvert(property, epiProperty));
                if (converter == null)
                {
                    continue;
                }

                var value = converter.Convert(property, epiProperty);
                target.SetValue(epiProperty.Name, value);
            }
        }
    }
}
