/*
 * Copies each source category's name onto the matching catalog node before saving. For every
 * transformed item, it walks the nodes to save and finds the source categories with the same
 * RecordId. It writes that name into both Name and DisplayName, then yields the same item. The
 * work runs lazily, one item per enumeration step, inside a profiling step.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;
    using System.Linq;

    using Prinerio.Storefront.Connector.Diagnostics;

    using EPiServer.Commerce.Catalog.ContentTypes;

    public class CategoryNamePatcher<TCategorySetDto, TCategory> : IPatcher<TCategorySetDto, IReadOnlyCollection<CategoryToSave<TCategory>>>
        where TCategorySetDto : ICategorySetDto
        where TCategory : NodeContent
    {
        public IEnumerable<TransformedItem<TCategorySetDto, IReadOnlyCollection<CategoryToSave<TCategory>>>> Patch(ImportContext context, IEnumerable<TransformedItem<TCategorySetDto, IReadOnlyCollection<CategoryToSave<TCategory>>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            foreach (var moduleCategories in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    foreach (var categoryToSave in moduleCategories.Target)
                    {
                        // Each node scans all source categories. If several share a RecordId, the
                        // last one's name wins; with none, the node keeps its current name.
                        foreach (var categoryDto in moduleCategories.Source.Categories.Where(x => x.RecordId == categoryToSave.RecordId))
                        {
                            categoryToSave.Node.Name = categoryDto.Name;
                            categoryToSave.Node.DisplayName = categoryDto.Name;
                        }
                    }

                    return moduleCategories;
                });
            }
        }
    }
}
