/*
 * Applies media changes to catalog entries during an import. For each item it unlinks removed
 * assets from the entry's media collection, saves updated and new media with their file content
 * copied from media storage into a blob, saves the entry, and then deletes the removed media
 * content. Write loads the language selector, the category-to-folder mapping and the fallback
 * folder into instance fields, and every per-item method reads them. An instance therefore carries
 * per-run state and only works inside an enumeration of Write. Nothing runs until the returned
 * sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.ChangeTrackings;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.SpecializedProperties;
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.DataAccess;
using EPiServer.Framework.Blobs;
using EPiServer.Security;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class MediaWriter<TEntryMediaDto, TEntry, TMedia> : IWriter<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>
        where TEntryMediaDto : IEntryMediaDto
        where TEntry : CatalogContentBase, IAssetContainer
        where TMedia : MediaData
    {
        private readonly IMediaHierarchyService _mediaHierarchyService;
        private readonly IBlobFactory _blobFactory;
        private readonly IContentRepository _contentRepository;
        private readonly IMediaStorage _mediaStorage;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        /// <summary>
        /// These three fields are null until an enumeration of Write fills them, and each new call
        /// to Write replaces them.
        /// </summary>
        private LanguageSelector _languageSelector;
        private Dictionary<ContentReference, ContentReference> _categoryToContentFolder;
        private ContentReference _contentFolderFallback;

        public MediaWriter(
            IBlobFactory blobFactory,
            IContentRepository contentRepository,
            IMediaStorage mediaStorage,
            LanguageSelectorFactory languageSelectorFactory,
            IMediaHierarchyService mediaHierarchyService)
        {
            _blobFactory = blobFactory ?? throw new ArgumentNullException(nameof(blobFactory));
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            _mediaStorage = mediaStorage ?? throw new ArgumentNullException(nameof(mediaStorage));
            _languageSelectorFactory = languageSelectorFactory ?? throw new ArgumentNullException(nameof(languageSelectorFactory));
            _mediaHierarchyService = mediaHierarchyService ?? throw new ArgumentNullException(nameof(mediaHierarchyService));
        }

        /// <summary>
        /// The method contains yield return, so the whole body runs only when the result is
        /// enumerated, including the setup and the null check. Each item is written before it is
        /// yielded, so a consumer that stops early leaves the remaining items unwritten.
        /// </summary>
        public IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> Write(ImportContext context, IEnumerable<TransformedItem<TEntryMediaDto, EntryMediaToSave<TEntry, TMedia>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            profilingItem.Monitor(() =>
            {
                _languageSelector = _languageSelectorFactory.Create(context.Language);
                _categoryToContentFolder = _mediaHierarchyService.GetCategoryToContentFolderMapping(_languageSelector);
                _contentFolderFallback = _mediaHierarchyService.GetContentFolderFallback(_languageSelector);
            });

            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            foreach (var transformedItem in transformedItems)
            {
                profilingItem.MonitorStep(() => WriteItem(transformedItem.Target));
                yield return transformedItem;
            }
        }

        private void WriteItem(EntryMediaToSave<TEntry, TMedia> item)
        {
            // An item with no additions, removals or updates is skipped, and its entry is not
            // saved.
            if (item.MediaToAdd.Count + item.MediaToRemove.Count + item.MediaToUpdate.Count == 0)
            {
                return;
            }

            var entry = item.Entry;

            // Unlinking, updating and adding all change the entry in memory, and a single
            // SaveEntry persists them. Media content is deleted only after that save, so the saved
            // entry no longer points at it.
            UnlinkMedia(entry, item.MediaToRemove);
            UpdateMedia(entry, item.MediaToUpdate);
            AddMedia(entry, item.MediaToAdd);
            SaveEntry(entry);

            RemoveMedia(item.MediaToRemove);
        }

        private static void UnlinkMedia(TEntry entry, IEnumerable<ContentReference> mediaLinks)
        {
            // The set makes each lookup cheap, and duplicate links in the input collapse into one.
            var removeSet = new HashSet<ContentReference>(mediaLinks);
            entry.CommerceMediaCollection.RemoveWhere(x => removeSet.Contains(x.AssetLink));
        }

        private void UpdateMedia(TEntry entry, IEnumerable<MediaAndFile<TMedia>> mediaItems)
        {
            var contentFolder = GetContentFolder(entry);

            foreach (var mediaAndFile in mediaItems)
            {
                ContentReference contentReference;

                // Media whose parent is not the target folder are saved and then moved. If no
                // folder resolves (null), the media are saved where they already are.
                if (contentFolder != null && mediaAndFile.Media.ParentLink != contentFolder)
                {
                    contentReference = SaveAndMoveMedia(mediaAndFile, contentFolder);
                }
                else
                {
                    contentReference = SaveMediaAndFile(mediaAndFile);
                }

                // The match ignores the work ID because the saved or moved reference can carry a
                // version ID that the stored asset link lacks. When no asset matches, the group
                // name and asset type stay unchanged.
                var commerceMedia = entry.CommerceMediaCollection.FirstOrDefault(x => x.AssetLink.CompareToIgnoreWorkID(contentReference));

                if (commerceMedia != null)
                {
                    commerceMedia.GroupName = mediaAndFile.GroupName;
                    commerceMedia.AssetType = mediaAndFile.AssetType;
                }
            }
        }

        private void AddMedia(TEntry entry, IEnumerable<MediaAndFile<TMedia>> mediaItems)
        {
            var contentFolder = GetContentFolder(entry);
            // Sort order restarts at 0 on each call, whatever the entry's existing media use. For
            // example, three new files get 0, 1 and 2.
            var sortOrder = 0;

            foreach (var mediaAndFile in mediaItems)
            {
                if (contentFolder != null)
                {
                    // The parent is set before the save, so new media are created directly in the
                    // resolved folder.
                    mediaAndFile.Media.ParentLink = contentFolder;
                }

                var commerceMedia = new CommerceMedia(SaveMediaAndFile(mediaAndFile), mediaAndFile.AssetType, mediaAndFile.GroupName, sortOrder++);
                entry.CommerceMediaCollection.Add(commerceMedia);
            }
        }

        private ContentReference SaveAndMoveMedia(MediaAndFile<TMedia> mediaItem, ContentReference destination)
        {
            var contentReference = SaveMediaAndFile(mediaItem);

            // Move returns the reference at the destination. UpdateMedia uses this reference to
            // find the matching asset.
            return _contentRepository.Move(contentReference, destination, AccessLevel.NoAccess, AccessLevel.NoAccess);
        }

        private ContentReference SaveMediaAndFile(MediaAndFile<TMedia> mediaItem)
        {
            var media = mediaItem.Media;
            // The blob is created in the media's own binary container and takes the staged file's
            // extension.
            var blob = _blobFactory.CreateBlob(media.BinaryDataContainer, mediaItem.FileInformation.Extension);

            using (var readStream = _mediaStorage.DownloadMedia(mediaItem.FileInformation.Url))
            {
                blob.Write(readStream);
            }

            // The staged file is deleted once its bytes are written to the blob, which happens
            // before the media content itself is saved.
            _mediaStorage.DeleteMedia(mediaItem.FileInformation.Url);

            media.BinaryData = blob;
            return SaveMedia(media);
        }

        /// <summary>
        /// This overridable hook saves the media. ForceCurrentVersion overwrites the current
        /// version, and AccessLevel.NoAccess requires no permission from the caller.
        /// </summary>
        protected virtual ContentReference SaveMedia(TMedia media)
        {
            return _contentRepository.Save(media, SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
        }

        /// <summary>
        /// This overridable hook saves the entry with the same save action and access level as
        /// media.
        /// </summary>
        protected virtual ContentReference SaveEntry(TEntry entry)
        {
            return _contentRepository.Save(entry, SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
        }

        private void RemoveMedia(IEnumerable<ContentReference> mediaToRemove)
        {
            foreach (var mediaLink in mediaToRemove)
            {
                // The true argument forces the delete even if other content still references the
                // media.
                _contentRepository.Delete(mediaLink, true, AccessLevel.NoAccess);
            }
        }

        private ContentReference GetContentFolder(TEntry entry)
        {
            // Looks up the folder mapped to the entry's category. The delegate supplies the
            // fallback folder when the category has no mapping.
            return _categoryToContentFolder.GetValueOr(GetCategoryReference(entry), missingReference => _contentFolderFallback);
        }

        /// <summary>
        /// By default the category is the entry's parent. Subclasses can override this to place
        /// media by another category.
        /// </summary>
        protected virtual ContentReference GetCategoryReference(TEntry entry)
        {
            return entry.ParentLink;
        }
    }
}
