/*
 * Turns media deletion requests into pairs of a catalog entry and one media item to remove from
 * it. Transform stores the context's language selector and the profiling item in fields, splits
 * the input into chunks of the configured paging size and hands each chunk to TransformChunk. For
 * each chunk, the subclass resolves the owning entry code, the entries and their commerce media
 * are loaded in that language, and every media item whose SourceUrl matches a deletion Url yields
 * one result. The stored fields are read only while results are enumerated, so a later Transform
 * call on the same instance changes what an unenumerated earlier result uses.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using EPiServer;
    using EPiServer.Commerce.Catalog.ContentTypes;
    using EPiServer.Core;
    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Extensions;
    using Prinerio.Storefront.Connector.Settings;

    using Mediachase.Commerce.Catalog;

    using Prinerio.Storefront.Connector.Diagnostics;

    public abstract class MediaDeletionTransformer<TMediaDeletion, TEntry, TMedia> : ITransformer<TMediaDeletion, MediaToDelete<TEntry>>
        where TMediaDeletion : IMediaDeletionDto where TEntry : CatalogContentBase, IAssetContainer where TMedia : MediaData, IMediaItem
    {
        private readonly IContentRepository _contentRepository;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly ReferenceConverter _referenceConverter;
        private readonly IPipelineSettings _pipelineSettings;

        /// <summary>
        /// Set in Transform and read lazily by TransformChunk, GetEntries and EntriesToMediaItems.
        /// </summary>
        private ILanguageSelector _languageSelector;
        private IRuntimeProfilingItem _profilingItem;

        /// <summary>
        /// Returns the code of the catalog entry that owns the media; GetEntries turns it into a
        /// content link.
        /// </summary>
        protected abstract string ResolveParentCode(TMediaDeletion mediaDeletion);

        protected MediaDeletionTransformer(IContentRepository contentRepository, LanguageSelectorFactory languageSelectorFactory, ReferenceConverter referenceConverter, IPipelineSettings pipelineSettings)
        {
            this._contentRepository = contentRepository;
            this._languageSelectorFactory = languageSelectorFactory;
            this._referenceConverter = referenceConverter;
            this._pipelineSettings = pipelineSettings;
        }

        public IEnumerable<TransformedItem<TMediaDeletion, MediaToDelete<TEntry>>> Transform(ImportContext context, IEnumerable<TMediaDeletion> items, IRuntimeProfilingItem profilingItem)
        {
            profilingItem.Monitor(() =>
            {
                this._languageSelector = this._languageSelectorFactory.Create(context.Language);
                this._profilingItem = profilingItem;
            });

            // TransformChunk is an iterator, so each chunk's repository loads run only when its
            // results are enumerated.
            return items.ToChunks(_pipelineSettings.PagingSize).SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TMediaDeletion, MediaToDelete<TEntry>>> TransformChunk(IEnumerable<TMediaDeletion> items)
        {
            var entries = _profilingItem.Monitor(() => this.GetEntries(items));
            var entriesToMediaItems = _profilingItem.Monitor(() => this.EntriesToMediaItems(entries));
            // Deletions sharing a Url are grouped under one key; for example, two deletions with
            // the same Url produce results that all carry the first of them.
            var urlsToRemove = items.ToLookup(deletion => deletion.Url);

            foreach (var entryToMediaItems in entriesToMediaItems)
            {
                // Matching is by exact SourceUrl, so one entry can yield several results and
                // unmatched media yield none.
                var mediaToDelete = entryToMediaItems.Value.Where(x => urlsToRemove.Contains(x.SourceUrl));

                foreach (var media in mediaToDelete)
                {
                    yield return _profilingItem.MonitorStep(() => new TransformedItem<TMediaDeletion, MediaToDelete<TEntry>>(urlsToRemove[media.SourceUrl].First(), new MediaToDelete<TEntry>(entryToMediaItems.Key, media)));
                }
            }
        }

        private IEnumerable<TEntry> GetEntries(IEnumerable<TMediaDeletion> items)
        {
            // Codes that resolve to an empty reference are dropped, and duplicates are removed so
            // an entry named by several deletions is loaded once.
            var entryContentReferences = _referenceConverter.GetContentLinks(items.Select(ResolveParentCode)).Select(x => x.Value).Where(x => !x.IsEmpty()).Distinct();
            // Loaded content that is not a TEntry is skipped.
            return _contentRepository.GetItems(entryContentReferences, this._languageSelector.Language).OfType<TEntry>();
        }

        private Dictionary<TEntry, List<TMedia>> EntriesToMediaItems(IEnumerable<TEntry> entries)
        {
            // The Select is deferred, so the AssetLinks are enumerated again on each Contains
            // check below.
            var entryToReferences = entries.ToDictionary(entry => entry, entry => entry.CommerceMediaCollection.Select(x => x.AssetLink));
            var entryToMediaItems = entryToReferences.ToDictionary(d => d.Key, d => new List<TMedia>());
            // Distinct makes an asset shared by several entries load once.
            var mediaQuery = this._contentRepository.GetItems(entryToReferences.SelectMany(x => x.Value).Distinct(), this._languageSelector.Language);

            foreach (TMedia media in mediaQuery.OfType<TMedia>())
            {
                // A media item referenced by several entries is added to the list of each of them.
                foreach (var entryContentReference in entryToReferences.Where(x => x.Value.Contains(media.ContentLink)))
                {
                    // The list is found by comparing content links while ignoring the work ID, not
                    // by a dictionary key lookup.
                    var entryMedia = entryToMediaItems.FirstOrDefault(x => x.Key.ContentLink.CompareToIgnoreWorkID(entryContentReference.Key.ContentLink));
                    entryMedia.Value.Add(media);
                }
            }
            
            // Entries with no loaded TMedia keep an empty list and yield no results.
            return entryToMediaItems;
        }
    }
}
