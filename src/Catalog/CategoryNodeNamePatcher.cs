/*
 * Sets the display name of each category node to be saved from the DTO's Name and passes every
 * item on unchanged otherwise.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryNodeNamePatcher<TCategoryNodeDto, TCategory> : IPatcher<TCategoryNodeDto, CategoryToSave<TCategory>>
        where TCategory : NodeContent
        where TCategoryNodeDto : ICategoryNodeDto
    {
        public IEnumerable<TransformedItem<TCategoryNodeDto, CategoryToSave<TCategory>>> Patch(ImportContext context,
            IEnumerable<TransformedItem<TCategoryNodeDto, CategoryToSave<TCategory>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            // This is a lazy iterator: nothing is renamed until the caller enumerates the result,
            // and each item is patched inside a profiling step just before it is yielded.
            foreach (var transformedItem in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    transformedItem.Target.Node.DisplayName = transformedItem.Source.Name;
                    return transformedItem;
                });
            }
        }
    }
}
