/*
 * Patches each product kit by copying the DTO's default kit properties onto the bundle content
 * through the base class's Map and its property value converters.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductKitAutoMappingPatcher<TProductKitDto, TProductKit>
        : AutoMappingBasePatcher<TProductKitDto, ProductKitToSave<TProductKit>>
        where TProductKitDto : IProductKitDto
        where TProductKit : BundleContent 
    {
        public ProductKitAutoMappingPatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters)
            : base(propertyValueConverters)
        {
        }

        protected override void PatchItem(TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>> item)
        {
            // The bundle is changed in place, and the bundle entries and category relations stay
            // as they are.
            Map(item.Source.DefaultProductKitProperties, item.Target.Bundle);
        }
    }
}
