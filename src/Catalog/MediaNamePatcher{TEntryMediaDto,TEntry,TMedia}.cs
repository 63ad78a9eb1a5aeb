/*
 * Gives every media item that is about to be added or updated the name of the file uploaded for
 * it. Items are patched lazily, one per enumeration step, each inside a profiling step, and passed
 * on otherwise unchanged. Removals carry only references and are left alone.
 */
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.Framework;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;

// ReSharper disable once CheckNamespace
namespace Prinerio.Storefront.Connector.Catalog
{
  public class MediaNamePatcher<TEntryMediaDto, TEntry, TMedia> : IPatcher<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>
    where TEntryMediaDto : IEntryMediaDto
    where TEntry : CatalogContentBase, IAssetContainer
    where TMedia : MediaData
  {        
    public IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> Patch(ImportContext context, IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> transformedItems, IRuntimeProfilingItem profilingItem)
    {
      foreach (var transformedItem in transformedItems)
      {
        // Because of yield, nothing is renamed until the caller enumerates the result.
        yield return profilingItem.MonitorStep(() =>
        {
          PatchNames(transformedItem.Target.MediaToAdd);
          PatchNames(transformedItem.Target.MediaToUpdate);

          return transformedItem;
        });
      }
    }

    private static void PatchNames(IEnumerable<MediaAndFile<TMedia>> mediaAndFiles)
    {
      foreach(var mediaAndFile in mediaAndFiles)
      {
        // For example, an upload whose file information is named "shoe.jpg" makes the media item's
        // Name "shoe.jpg".
        mediaAndFile.Media.Name = mediaAndFile.FileInformation.Name;
      }
    }
  }
}
