/*
 * Turns staged media DTOs into per-entry media change sets. It downloads each referenced file,
 * compares it with media already linked to the catalog entry, and sorts the outcome into
 * additions, updates and removals. Transform loads the language selector and the
 * category-to-folder mapping into fields, then processes items lazily in chunks. Each chunk loads
 * its catalog entries in one batch, and TransformEntry handles one entry at a time. Subclasses
 * supply the entry code for a DTO and for an entry, and may override the category used for the
 * folder lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.DataAbstraction;
using EPiServer.Core;
using EPiServer.Web;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
  public abstract class MediaTransformer<TEntryMediaDto, TEntry, TMedia> : ITransformer<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>
    where TEntryMediaDto : IEntryMediaDto
    where TEntry : CatalogContentBase, IAssetContainer
    where TMedia : MediaData, IMediaItem
  {
    /// <summary>
    /// Fixed extension used to pick the media content type for every new item, whatever the source
    /// URL ends with.
    /// </summary>
    private const string Extension = ".jpg";
    private readonly ReferenceConverter _referenceConverter;
    private readonly IContentRepository _contentRepository;
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly ContentMediaResolver _contentMediaResolver;
    private readonly LanguageSelectorFactory _languageSelectorFactory;
    private readonly SiteDefinition _siteDefinition;
    private readonly IMediaStorage _mediaStorage;
    private readonly IMediaHierarchyService _mediaHierarchyService;
    private readonly IPipelineSettings _pipelineSettings;
    private readonly IReadOnlyCollection<IMediaDownloader> _mediaDownloaders;
    /// <summary>
    /// Per-run state set by Transform and read by the lazily enumerated chunks, so the results of
    /// one Transform call must be consumed before the next call on the same instance.
    /// </summary>
    private ILanguageSelector _languageSelector;
    private IRuntimeProfilingItem _profilingItem;
    private Dictionary<ContentReference, ContentReference> _categoryToContentFolder;
    private ContentReference _contentFolderFallback;

    public MediaTransformer(ReferenceConverter referenceConverter,
      IContentRepository contentRepository,
      IContentTypeRepository contentTypeRepository,      
      ContentMediaResolver contentMediaResolver,
      LanguageSelectorFactory languageSelectorFactory,
      SiteDefinition siteDefinition,
      IEnumerable<IMediaDownloader> mediaDownloaders,
      IMediaStorage mediaStorage,
      IMediaHierarchyService mediaHierarchyService,
      IPipelineSettings pipelineSettings)
    {
      if (mediaDownloaders == null) throw new ArgumentNullException(nameof(mediaDownloaders));

      _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
      _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
      _contentTypeRepository = contentTypeRepository ?? throw new ArgumentNullException(nameof(contentTypeRepository));
      _contentMediaResolver = contentMediaResolver ?? throw new ArgumentNullException(nameof(contentMediaResolver));
      _languageSelectorFactory = languageSelectorFactory ?? throw new ArgumentNullException(nameof(languageSelectorFactory));
      _siteDefinition = siteDefinition ?? throw new ArgumentNullException(nameof(siteDefinition));
      _mediaStorage = mediaStorage ?? throw new ArgumentNullException(nameof(mediaStorage));
      _mediaHierarchyService = mediaHierarchyService ?? throw new ArgumentNullException(nameof(mediaHierarchyService));
      _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
      // Materialized once so the downloader sequence is not enumerated again for each media item.
      _mediaDownloaders = mediaDownloaders.ToArray();
    }

    /// <summary>
    /// Its private setter is not called here, so it stays 0 unless overridden and the pipeline
    /// setting applies.
    /// </summary>
    protected virtual int PagingSize { get; private set; }

    public IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> Transform(ImportContext context, IEnumerable<TEntryMediaDto> items, IRuntimeProfilingItem profilingItem)
    {
      if (context == null) throw new ArgumentNullException(nameof(context));
      if (items == null) throw new ArgumentNullException(nameof(items));

      _profilingItem = profilingItem;
      // Runs eagerly, before any chunk is produced, so the mapping and the fallback are loaded
      // once per Transform call.
      _profilingItem.Monitor(() =>
      {
        _languageSelector = _languageSelectorFactory.Create(context.Language);
        _categoryToContentFolder = _mediaHierarchyService.GetCategoryToContentFolderMapping(_languageSelector);
        _contentFolderFallback = _mediaHierarchyService.GetContentFolderFallback(_languageSelector);
      });      

      // For example, a PagingSize of 0 with a pipeline paging size of 50 gives chunks of 50 DTOs,
      // while an override of 20 gives chunks of 20.
      var chunkSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;
      return items.ToChunks(chunkSize).SelectMany(TransformChunk);
    }
    
    protected abstract string ResolveCode(TEntryMediaDto entryMediaDto);
    protected abstract string ResolveCode(TEntry entry);

    private IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> TransformChunk(IReadOnlyCollection<TEntryMediaDto> items)
    {
      var entries = _profilingItem.Monitor(() =>
      {
        // Codes that resolve to an empty link, meaning no such entry, are dropped, and Distinct
        // stops several DTOs for the same entry from loading it twice.
        var entryLinks = items.Select(ResolveCode)
          .Select(code => _referenceConverter.GetContentLink(code))
          .Where(link => !link.IsEmpty())
          .Distinct();        

        return _contentRepository.GetItems(entryLinks, _languageSelector.Language)
          .Cast<TEntry>()
          .ToDictionary(ResolveCode, StringComparer.OrdinalIgnoreCase);
      });

      // DTOs whose entry was not loaded are dropped silently. Each remaining entry is a writable
      // clone, so the media changes can modify it.
      return items.Select(item => new { item, code = ResolveCode(item) })
        .Select(x => new { x.item, x.code, entry = entries.GetValueOrDefault(x.code) })
        .Where(x => x.entry != null)
        .Select(x => _profilingItem.MonitorStep(() => TransformEntry(x.item, (TEntry)x.entry.CreateWritableClone())));
    }

    private TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>> TransformEntry(TEntryMediaDto item, TEntry entry)
    {
      // Built from every DTO URL, not just from successful downloads, so existing media whose
      // download failed or was unchanged is not removed.
      var urlsToImport = new HashSet<string>(item.Media.Select(x => x.Url), StringComparer.OrdinalIgnoreCase);
      var existingFiles = LoadExistingFiles(entry);

            // Null results are skipped: no downloader, a failed download, or unchanged media. New
            // media has an empty ContentLink and goes to additions, while a clone of existing
            // media keeps its link and goes to updates.
            var lookup = item.Media.Select(x => TryTransformMediaItem(x, existingFiles.GetValueOrDefault(x.Url), entry))
        .Where(x => x != null)
        .ToLookup(x => x.Media.ContentLink.IsEmpty());
      var mediaToAdd = lookup[true].ToArray();
      var mediaToUpdate = lookup[false].ToArray();
      var mediaToRemove = new ContentReference[0];
      // Partial DTOs only add or update. Example: with A and B existing, a full DTO listing A and
      // C adds C, updates or skips A, and removes B; a partial DTO would leave B in place.
      if (!item.IsPartial)
      {
        mediaToRemove = existingFiles.Values
          .Where(x => !urlsToImport.Contains(x.SourceUrl))
          .Select(x => x.ContentLink)
          .ToArray();
      }

      var target = new EntryMediaToSave<TEntry, TMedia>(entry, mediaToAdd, mediaToUpdate, mediaToRemove);
      return new TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>(item, target);
    }

    private MediaAndFile<TMedia> TryTransformMediaItem(IMediaDto mediaDto, TMedia existingMedia, TEntry entry)
    {
      // The first downloader that claims the URL is used. If none does, or the download fails, the
      // item yields null.
      MediaFile mediaFile = _mediaDownloaders.FirstOrDefault(x => x.CanDownload(mediaDto.Url))?.TryDownload(mediaDto.Url);
      if (mediaFile == null) return null;
      // The downloaded file is disposed once it has been uploaded and the result built.
      using (mediaFile)
      {
        TMedia media;
        if (existingMedia != null)
        {
          var categoryReference = GetCategoryReference(entry);
          // Categories without a mapped folder use the shared fallback folder.
          var contentFolderReference = _categoryToContentFolder.GetValueOr(categoryReference, missingReference => _contentFolderFallback);

          // Unchanged content already under the expected folder needs no work. A different
          // identifier or a different folder re-uploads the file through a writable clone.
          if (string.Equals(mediaFile.ContentIdentifier, existingMedia.ContentIdentifier, StringComparison.OrdinalIgnoreCase) && existingMedia.ParentLink.CompareToIgnoreWorkID(contentFolderReference))
          {
            return null;
          }
          media = (TMedia)existingMedia.CreateWritableClone();
        }
        else
        {
          media = CreateNew(mediaDto.Url);
        }

        var fileInfo = _mediaStorage.UploadMedia(mediaFile);
        // Storing the downloaded identifier lets the next run recognize unchanged content in the
        // check above.
        media.ContentIdentifier = mediaFile.ContentIdentifier;

        return new MediaAndFile<TMedia>(media, fileInfo, mediaDto.AssetType, mediaDto.GroupName);
      }
    }

    private IDictionary<string, TMedia> LoadExistingFiles(TEntry content)
    {
      var entryMediaReferences = content.CommerceMediaCollection.Select(x => x.AssetLink);
      // Media without a SourceUrl are ignored. Two linked media with the same SourceUrl, compared
      // case-insensitively, make ToDictionary throw ArgumentException.
      return _contentRepository.GetItems(entryMediaReferences, _languageSelector.Language)
        .OfType<TMedia>()
        .Where(x => !string.IsNullOrWhiteSpace(x.SourceUrl))
        .ToDictionary(x => x.SourceUrl, StringComparer.OrdinalIgnoreCase);
    }

    private TMedia CreateNew(string sourceUrl)
    {
      // Throws NotSupportedException when no media type is registered for the fixed extension.
      var mediaType = _contentMediaResolver.GetFirstMatching(Extension);
      if (mediaType == null)
      {
        throw new NotSupportedException($"No media type matching the extension '{Extension}'.");
      }
      var contentType = _contentTypeRepository.Load(mediaType);
      // New media is created unsaved under the site's global assets root in the run's language.
      // SourceUrl ties it to its URL so LoadExistingFiles finds it on later runs.
      var newMedia = _contentRepository.GetDefault<TMedia>(_siteDefinition.GlobalAssetsRoot, contentType.ID, _languageSelector.Language);
      
      newMedia.SourceUrl = sourceUrl;
      return newMedia;
    }

    /// <summary>
    /// Defaults to the entry's parent as the category for the folder lookup; subclasses may return
    /// another reference.
    /// </summary>
    protected virtual ContentReference GetCategoryReference(TEntry entry)
    {
      return entry.ParentLink;
    }
  }
}
