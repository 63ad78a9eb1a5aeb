/*
 * Copies DTO properties onto each category node of a tree import, pairing every node to save with
 * the DTO categories that share its record id.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryTreeAutoMappingPatcher<TCategoryTreeDto, TCategory> : AutoMappingBasePatcher<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>
        where TCategory : NodeContent
        where TCategoryTreeDto : ICategoryTreeDto
    {
        public CategoryTreeAutoMappingPatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters) : base(propertyValueConverters)
        {
        }

        protected override void PatchItem(TransformedItem<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>> item)
        {
            foreach (var target in item.Target)
            {
                // Record ids are compared as strings, so a target id of 42 matches a DTO category
                // whose RecordId is "42"; each match is mapped in turn onto the same node.
                foreach (var category in item.Source.Categories.Where(x => x.RecordId == target.RecordId.ToString()))
                {
                    Map(category.Properties, target.Node);
                }
            }
        }
    }
}
