/*
 * Copies source property values onto the catalog nodes about to be saved. Each target is matched
 * to source categories by RecordId, and the base class's Map, with its property value converters,
 * does the copying.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryAutoMappingPatcher<TCategorySetDto, TCategory> :
        AutoMappingBasePatcher<TCategorySetDto, IReadOnlyCollection<CategoryToSave<TCategory>>>
        where TCategorySetDto : ICategorySetDto
        where TCategory : NodeContent
    {
        public CategoryAutoMappingPatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters) : base(propertyValueConverters) { }

        protected override void PatchItem(TransformedItem<TCategorySetDto, IReadOnlyCollection<CategoryToSave<TCategory>>> item)
        {
            foreach (var target in item.Target)
            {
                // Every source category with the target's RecordId is mapped, in source order; a
                // target with no match is left unchanged.
                foreach (var category in item.Source.Categories.Where(x => x.RecordId == target.RecordId))
                {
                    Map(category.Properties, target.Node);
                }
            }
        }
    }
}
