/*
 * Copies the property values of a single category DTO onto the node that will be saved, using the
 * auto-mapping base and its property value converters.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryNodeAutoMappingPatcher<TCategoryNodeDto, TCategory> : AutoMappingBasePatcher<TCategoryNodeDto, CategoryToSave<TCategory>>
        where TCategory : NodeContent
        where TCategoryNodeDto : ICategoryNodeDto
    {
        public CategoryNodeAutoMappingPatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters) : base(propertyValueConverters)
        {
        }

        protected override void PatchItem(TransformedItem<TCategoryNodeDto, CategoryToSave<TCategory>> item)
        {
            // Only the Node of the CategoryToSave is patched; the rest of the target is left
            // alone.
            Map(item.Source.Properties, item.Target.Node);
        }
    }
}
