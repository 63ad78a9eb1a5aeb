/*
 * Applies the save plans built by the transformer: for each catalog entry it unlinks, updates and
 * adds media, publishes the entry, then permanently deletes the media it unlinked. Write sets the
 * language selector and category-to-folder mapping on the instance before it processes any item,
 * and then writes items one by one under the profiling item. New media content is filled from
 * files held in the media storage, and each staged file is deleted after it has been copied into a
 * blob.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector.Catalog
{
    public partial class MediaWriter<TEntry, TMedia> : IWriter<EntryMediaToSave<TEntry, TMedia>>
        where TEntry : EntryContentBase
        where TMedia : MediaData
    {
        private readonly IMediaHierarchyService _mediaHierarchyService;
        private readonly BlobFactory _blobFactory;

        private readonly IContentRepository _contentRepository;
        private readonly IMediaStorage _mediaStorage;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        /// <summary>
        /// Created on each Write call from context.Language.
        /// </summary>
        private LanguageSelector _languageSelector;

        /// <summary>
        /// Category-to-content-folder references, rebuilt from the hierarchy service on each Write
        /// call.
        /// </summary>
        private Dictionary<ContentReference, ContentReference> _categoryToContentFolder;

        public MediaWriter(
            BlobFactory blobFactory,
            IContentRepository contentRepository,
            IMediaStorage mediaStorage,
            LanguageSelectorFactory languageSelectorFactory,
            IMediaHierarchyService mediaHierarchyService)
        {
            if (blobFactory == null)
            {
                throw new ArgumentNullException("blobFactory");
            }
            if (contentRepository == null)
            {
                throw new ArgumentNullException("contentRepository");
            }
            if (mediaStorage == null)
            {
                throw new ArgumentNullException("mediaStorage");
            }
            if (languageSelectorFactory == null)
            {
                throw new ArgumentNullException("languageSelectorFactory");
            }
            if (mediaHierarchyService == null)
            {
                throw new ArgumentNullException("mediaHierarchyService");
            }
            _blobFactory = blobFactory;
            _contentRepository = contentRepository;
            _mediaStorage = mediaStorage;
            _languageSelectorFactory = languageSelectorFactory;
            _mediaHierarchyService = mediaHierarchyService;
        }

        public void Write(ImportContext context, IEnumerable<EntryMediaToSave<TEntry, TMedia>> items, IRuntimeProfilingItem profilingItem)
        {
            // Runs before the items check, so the selector and mapping are set even if items turns
            // out to be null.
            profilingItem.Monitor(() =>
            {
                _languageSelector = _languageSelectorFactory.Create(context.Language);
                _categoryToContentFolder = _mediaHierarchyService.GetCategoryToContentFolderMapping(_languageSelector);
            });
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            foreach (var item in items)
            {
                profilingItem.MonitorStep(() => WriteItem(item));
            }
        }

        private void WriteItem(EntryMediaToSave<TEntry, TMedia> item)
        {
            var totalChanges = item.MediaToAdd.Count + item.MediaToRemove.Count + item.MediaToUpdate.Count;
            // Plans with no changes are skipped, so an unchanged entry is not published again.
            if (totalChanges == 0)
            {
                return;
            }
            var entry = item.Entry;
            
            // The removed links are taken off the entry before it is saved, so the published entry
            // no longer points at media that RemoveMedia will delete.
            UnlinkMedia(entry, item.MediaToRemove);
            UpdateMedia(entry, item.MediaToUpdate);
            AddMedia(entry, item.MediaToAdd);
            
            SaveEntry(entry);
            // Deletion comes after SaveEntry, once the entry no longer references these assets.
            RemoveMedia(item.MediaToRemove);
        }

        /// <summary>
        /// Removes every media link whose AssetLink is in mediaLinks; links not on the entry are
        /// ignored.
        /// </summary>
        private static void UnlinkMedia(TEntry entry, IEnumerable<ContentReference> mediaLinks)
        {
            var removeSet = mediaLinks.ToHashSet();

            entry.CommerceMediaCollection.RemoveWhere(x => removeSet.Contains(x.AssetLink));
        }

        /// <summary>
        /// Publishes the media and then moves it under destination, returning the reference Move
        /// gives back.
        /// </summary>
        private ContentReference SaveAndMoveMedia(MediaAndFile<TMedia> mediaItem, ContentReference destination)
        {
            var mediaLink = SaveMedia(mediaItem);
            // NoAccess as the required level means neither the move nor the saves and deletes in
            // this class depend on the current user's permissions.
            return _contentRepository.Move(
                mediaLink,
                destination,
                AccessLevel.NoAccess,
                AccessLevel.NoAccess);
        }

        /// <summary>
        /// Copies the staged file into a new blob in the media's own binary data container, removes
        /// the staged file and publishes the media.
        /// </summary>
        private ContentReference SaveMedia(MediaAndFile<TMedia> mediaItem)
        {
            var media = mediaItem.Media;
            
            var blob = _blobFactory.CreateBlob(media.BinaryDataContainer, mediaItem.FileInformation.Extension);

            // The download stream is disposed before the staged file is deleted.
            using (var source = _mediaStorage.DownloadMedia(mediaItem.FileInformation.Url))
            {
                blob.Write(source);
            }
            _mediaStorage.DeleteMedia(mediaItem.FileInformation.Url);

            media.BinaryData = blob;
            
            // Published immediately; the returned reference is what SaveAndMoveMedia then moves.
            return _contentRepository.Save(media, SaveAction.Publish, AccessLevel.NoAccess);
        }

        private void SaveEntry(TEntry entry)
        {
            _contentRepository.Save(entry, SaveAction.Publish, AccessLevel.NoAccess);
        }

        private void RemoveMedia(IEnumerable<ContentReference> mediaToRemove)
        {
            foreach (var mediaLink in mediaToRemove)
            {
                // forceDeletePermanently removes the content outright instead of moving it to the
                // trash.
                _contentRepository.Delete(mediaLink, forceDeletePermanently: true, accessLevel: AccessLevel.NoAccess);
            }
        }
    }
}
