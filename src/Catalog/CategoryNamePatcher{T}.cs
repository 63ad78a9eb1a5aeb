/*
 * Copies category names from source records onto the target nodes with the same RecordId, yielding
 * each item lazily so nothing changes until the result is enumerated.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Linq;
    using System.Collections.Generic;

    using EPiServer.Commerce.Catalog.ContentTypes;

    using Diagnostics;

    public class CategoryNamePatcher<T> : IPatcher<IReadOnlyCollection<CategoryDto>, IReadOnlyCollection<CategoryToSave<T>>> where T : NodeContent
    {
        public IEnumerable<TransformedItem<IReadOnlyCollection<CategoryDto>, IReadOnlyCollection<CategoryToSave<T>>>> Patch(ImportContext context, IEnumerable<TransformedItem<IReadOnlyCollection<CategoryDto>, IReadOnlyCollection<CategoryToSave<T>>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                // Each item's patching runs as one monitored step, which returns that same item.
                yield return profilingItem.MonitorStep(() =>
                {
                    foreach (var target in transformedItem.Target)
                    {
                        // Each target rescans all sources; with duplicate RecordIds the last
                        // match's name wins, and an unmatched target keeps its name.
                        foreach (var source in transformedItem.Source.Where(x => x.RecordId == target.RecordId))
                        {
                            target.Node.Name = source.Name;
                        }
                    }
                    return transformedItem;
                });
            }
        }
    }
}
