/*
 * Reads each incoming entry-media record, finds the matching catalog entry and works out which
 * media to add, update or remove for it, producing one save plan per entry. Transform first sets
 * the language selector and category-to-folder mapping on the instance, then returns a lazy
 * sequence that processes items in chunks. For each chunk TransformChunk loads the entries in one
 * query, and TransformEntry compares the record's URLs with the entry's current media. Because the
 * selector and mapping are instance fields read during enumeration, a second Transform call
 * replaces them for any sequence that has not yet been enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using EPiServer.Web;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector.Catalog
{
    public abstract partial class MediaTransformer<TEntry, TMedia> : ITransformer<EntryMediaDto, EntryMediaToSave<TEntry, TMedia>>
        where TEntry : EntryContentBase
        where TMedia : MediaData, IMediaItem
    {
        /// <summary>
        /// CreateNew uses this to choose the media content type, so every media item it creates
        /// gets the type registered for .jpg, whatever format the source URL points to.
        /// </summary>
        private const string Extension = ".jpg";

        // This number is fairly arbitrary, and was selected highly experimentally.
        // The idea is to split calls to GetItems into chunks of 100 in order to reduce
        // the size of the complex load query, which otherwise would be very slow.
        private const int ChunkSize = 100;

        private readonly ReferenceConverter _referenceConverter;
        private readonly IContentRepository _contentRepository;
        private readonly IContentTypeRepository _contentTypeRepository;
        private readonly ContentMediaResolver _contentMediaResolver;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly SiteDefinition _siteDefinition;
        private readonly IMediaStorage _mediaStorage;
        private readonly IMediaHierarchyService _mediaHierarchyService;
        /// <summary>
        /// Copied to an array in the constructor so the injected sequence is enumerated only once.
        /// </summary>
        private readonly IReadOnlyCollection<IMediaDownloader> _mediaDownloaders;

        /// <summary>
        /// Created from context.Language on each Transform call; supplies the language for every
        /// content load and for GetDefault.
        /// </summary>
        private ILanguageSelector _languageSelector;

        /// <summary>
        /// Saved from Transform so that the chunk and item steps, which run later during
        /// enumeration, report to the same profiling item.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;

        /// <summary>
        /// Category-to-content-folder references, rebuilt on each Transform call from the hierarchy
        /// service.
        /// </summary>
        private Dictionary<ContentReference, ContentReference> _categoryToContentFolder;

        protected MediaTransformer(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            IContentTypeRepository contentTypeRepository,
            ContentMediaResolver contentMediaResolver,
            LanguageSelectorFactory languageSelectorFactory,
            SiteDefinition siteDefinition,
            IEnumerable<IMediaDownloader> mediaDownloaders,
            IMediaStorage mediaStorage,
            IMediaHierarchyService mediaHierarchyService)
        {
            if (referenceConverter == null)
            {
                throw new ArgumentNullException("referenceConverter");
            }
            if (contentRepository == null)
            {
                throw new ArgumentNullException("contentRepository");
            }
            if (contentTypeRepository == null)
            {
                throw new ArgumentNullException("contentTypeRepository");
            }
            if (contentMediaResolver == null)
            {
                throw new ArgumentNullException("contentMediaResolver");
            }
            if (languageSelectorFactory == null)
            {
                throw new ArgumentNullException("languageSelectorFactory");
            }
            if (siteDefinition == null)
            {
                throw new ArgumentNullException("siteDefinition");
            }
            if (mediaDownloaders == null)
            {
                throw new ArgumentNullException("mediaDownloaders");
            }
            if (mediaStorage == null)
            {
                throw new ArgumentNullException("mediaStorage");
            }
            if (mediaHierarchyService == null)
            {
                throw new ArgumentNullException("mediaHierarchyService");
            }
            _referenceConverter = referenceConverter;
            _contentRepository = contentRepository;
            _contentTypeRepository = contentTypeRepository;
            _contentMediaResolver = contentMediaResolver;
            _languageSelectorFactory = languageSelectorFactory;
            _siteDefinition = siteDefinition;
            _mediaStorage = mediaStorage;
            _mediaHierarchyService = mediaHierarchyService;
            // Every argument is null-checked above, so all of these fields are non-null once
            // construction succeeds.
            _mediaDownloaders = mediaDownloaders.ToArray();
        }

        /// <summary>
        /// Maps a record to its entry code. It is called twice per item, once to build the load
        /// query and once to match the loaded entries, so both calls must give the same code for an
        /// item to be matched.
        /// </summary>
        protected abstract string ResolveCode(EntryMediaDto entryMediaDto);

        public IEnumerable<TransformedItem<EntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> Transform(ImportContext context, IEnumerable<EntryMediaDto> items, IRuntimeProfilingItem profilingItem)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            _profilingItem = profilingItem;
            // Runs eagerly, before any item is enumerated, because Transform itself is not an
            // iterator.
            _profilingItem.Monitor(() =>
            {
                _languageSelector = _languageSelectorFactory.Create(context.Language);
                _categoryToContentFolder = _mediaHierarchyService.GetCategoryToContentFolderMapping(_languageSelector);
            });
            // Deferred: no chunk is loaded or transformed until the caller enumerates the result.
            return items
                .ToChunks(ChunkSize)
                .SelectMany(TransformChunk);
        }

        /// <summary>
        /// Returns a sequence for one chunk; the entry load below happens at once, but each item is
        /// transformed only when that sequence is enumerated.
        /// </summary>
        private IEnumerable<TransformedItem<EntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> TransformChunk(IReadOnlyCollection<EntryMediaDto> items)
        {
            // Load every variant/bundle/package in this chunk (for performance)
            var entries = _profilingItem.Monitor(() =>
            {
                // Codes that resolve to an empty link are dropped, and Distinct keeps duplicate
                // codes in the chunk from loading the same entry twice.
                IEnumerable<ContentReference> entryReferences = items
                    .Select(ResolveCode)
                    .Select(code => _referenceConverter.GetContentLink(code))
                    .Where(link => !link.IsEmpty())
                    .Distinct();
                // Keyed by Code case-insensitively, so a record coded "ab-1" matches an entry
                // coded "AB-1".
                return _contentRepository.GetItems(entryReferences, _languageSelector.Language)
                    .Cast<TEntry>()
                    .ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase);
            });
            // Transform
            return items
                .Select(item => new
                {
                    item,
                    code = ResolveCode(item)
                })
                .Select(c => new
                {
                    c.item,
                    c.code,
                    entry = entries.GetValueOrDefault(c.code)
                })
                .Where(c => c.entry != null)
                .Select(c => _profilingItem.MonitorStep(() => TransformEntry(c.item, (TEntry)c.entry.CreateWritableClone())));
        }

        /// <summary>
        /// Builds one save plan: URLs in the record are matched to the entry's existing media by
        /// SourceUrl, and existing media whose SourceUrl is no longer listed are marked for
        /// removal.
        /// </summary>
        private TransformedItem<EntryMediaDto, EntryMediaToSave<TEntry, TMedia>> TransformEntry(EntryMediaDto item, TEntry entry)
        {
            // Case-insensitive, matching the key comparison in LoadExistingFiles, so URLs that
            // differ only in case count as the same file.
            var urlsToImport = item.Media
                .ToHashSet(x => x.Url, StringComparer.OrdinalIgnoreCase);

            var existingFiles = LoadExistingFiles(entry);

            // Each record URL gets its existing media item, or null if none; TryTransformMediaItem
            // may return null, and those results are dropped.
            var filesToAddOrUpdateLookup = item.Media
                .Select(x => TryTransformMediaItem(x, existingFiles.GetValueOrDefault(x.Url), entry))
                .Where(x => x != null)
                .ToLookup(x => x.DoesNotReferenceExisting);

            // Results with DoesNotReferenceExisting false go into this array, which is passed as
            // the third constructor argument; results with true go into filesToAdd below.
            var filesToAddOrUpdate = filesToAddOrUpdateLookup[false].ToArray();
            var filesToAdd = filesToAddOrUpdateLookup[true].ToArray();

            // Example: if an entry has media from URLs A and B and the record lists A and C, B's
            // content link is removed, A is matched and C has no existing file.
            var filesToRemove = existingFiles.Values
                .Where(x => !urlsToImport.Contains(x.SourceUrl))
                .Select(x => x.ContentLink)
                .ToArray();

            var result = new EntryMediaToSave<TEntry, TMedia>(entry, filesToAdd, filesToAddOrUpdate, filesToRemove);
            return new TransformedItem<EntryMediaDto, EntryMediaToSave<TEntry, TMedia>>(
                item,
                result);
        }

        /// <summary>
        /// Only linked assets of type TMedia with a non-blank SourceUrl are returned; two such
        /// assets whose SourceUrl differs only in case would make ToDictionary throw.
        /// </summary>
        private IDictionary<string, TMedia> LoadExistingFiles(TEntry content)
        {
            var entryMediaReferences = content.CommerceMediaCollection.Select(x => x.AssetLink);
            return _contentRepository.GetItems(entryMediaReferences, _languageSelector.Language)
                .OfType<TMedia>()
                .Where(x => !string.IsNullOrWhiteSpace(x.SourceUrl))
                .ToDictionary(x => x.SourceUrl, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates an unsaved media item under the site's global assets root, in the current
        /// language, that remembers its source URL.
        /// </summary>
        private TMedia CreateNew(string sourceUrl)
        {
            var type = _contentMediaResolver.GetFirstMatching(Extension);
            // Throws when no media type is registered for the extension, so nothing is created
            // with a missing type.
            if (type == null)
            {
                throw new NotSupportedException(string.Format("No media type matching the extension '{0}'.", Extension));
            }
            var contentType = _contentTypeRepository.Load(type);
            var image = _contentRepository.GetDefault<TMedia>(_siteDefinition.GlobalAssetsRoot, contentType.ID, _languageSelector.Language);
            image.SourceUrl = sourceUrl;
            return image;
        }
    }
}
