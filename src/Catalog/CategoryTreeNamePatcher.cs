/*
 * Copies each source category's name onto the display name of the matching node to be saved. Nodes
 * are matched by RecordId, once per tree, inside one profiled step.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryTreeNamePatcher<TCategoryTreeDto, TCategory> : IPatcher<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>
        where TCategoryTreeDto : ICategoryTreeDto
        where TCategory : NodeContent
    {
        public IEnumerable<TransformedItem<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>> Patch(ImportContext context, IEnumerable<TransformedItem<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    foreach (var categoryToSave in transformedItem.Target)
                    {
                        // Uses plain string equality, so it is case-sensitive, and it scans the
                        // whole source list for every node.
                        var sourceCategory = transformedItem.Source.Categories.Where(x => x.RecordId == categoryToSave.RecordId);

                        // If several source categories share the RecordId, the last one's name
                        // wins. If none match, DisplayName stays as it was.
                        foreach (var category in sourceCategory)
                        {
                            categoryToSave.Node.DisplayName = category.Name;
                        }
                    }

                    return transformedItem;
                });
            }
        }
    }
}
