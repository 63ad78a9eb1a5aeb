/*
 * Bundles one catalog entry with the media changes computed for it: new media to create, existing
 * media to update, and references of media to remove. MediaTransformer builds it and
 * MediaNamePatcher renames the media it holds.
 */
using System;
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;

// ReSharper disable once CheckNamespace
namespace Prinerio.Storefront.Connector.Catalog
{
  public class EntryMediaToSave<TEntry, TMedia> where TEntry : CatalogContentBase, IAssetContainer
                                                where TMedia : MediaData
  {
    private readonly TEntry _entry;
    /// <summary>
    /// Each pairs a media item with the file uploaded for it; MediaTransformer puts items whose
    /// ContentLink is empty here.
    /// </summary>
    private readonly IReadOnlyCollection<MediaAndFile<TMedia>> _mediaToAdd;
    private readonly IReadOnlyCollection<MediaAndFile<TMedia>> _mediaToUpdate;
    /// <summary>
    /// Only references are held, because nothing is uploaded for removals.
    /// </summary>
    private readonly IReadOnlyCollection<ContentReference> _mediaToRemove;
    
    /// <summary>
    /// All four arguments are required, and an empty collection means there is nothing to do for
    /// that kind of change.
    /// </summary>
    public EntryMediaToSave(TEntry entry, IReadOnlyCollection<MediaAndFile<TMedia>> mediaToAdd, IReadOnlyCollection<MediaAndFile<TMedia>> mediaToUpdate, IReadOnlyCollection<ContentReference> mediaToRemove)
    {
      if (entry == null) throw new ArgumentNullException(nameof(entry));
      if (mediaToAdd == null) throw new ArgumentNullException(nameof(mediaToAdd));
      if (mediaToUpdate == null) throw new ArgumentNullException(nameof(mediaToUpdate));
      if (mediaToRemove == null) throw new ArgumentNullException(nameof(mediaToRemove));

      _entry = entry;
      _mediaToAdd = mediaToAdd;
      _mediaToUpdate = mediaToUpdate;
      _mediaToRemove = mediaToRemove;
    }

    public TEntry Entry => _entry;
    public IReadOnlyCollection<MediaAndFile<TMedia>> MediaToAdd => _mediaToAdd;
    public IReadOnlyCollection<MediaAndFile<TMedia>> MediaToUpdate => _mediaToUpdate;
    public IReadOnlyCollection<ContentReference> MediaToRemove => _mediaToRemove;
  }
}
