/*
 * Runs PatchNames on the media an entry will add and on the media it will update, one profiled
 * step per item, yielding each item lazily once patched.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;

    using EPiServer.Commerce.Catalog.ContentTypes;
    using EPiServer.Core;

    using Diagnostics;

    public partial class MediaNamePatcher<TEntry, TMedia> : IPatcher<EntryMediaDto, EntryMediaToSave<TEntry, TMedia>>
        where TEntry : EntryContentBase
        where TMedia : MediaData
    {
        public IEnumerable<TransformedItem<EntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> Patch(ImportContext context, IEnumerable<TransformedItem<EntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    // Media to add are handled before media to update, and the item itself is
                    // returned so later stages receive the same object.
                    PatchNames(transformedItem.Target.MediaToAdd);
                    PatchNames(transformedItem.Target.MediaToUpdate);
                    return transformedItem;
                });
            }
        }
    }
}
