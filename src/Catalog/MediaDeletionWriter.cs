/*
 * Detaches media from catalog items and deletes the media content. Write cuts the items into
 * chunks; WriteChunk removes each media link from its parent's CommerceMediaCollection, publishes
 * each changed parent and then deletes the collected assets. The profiling item given to Write is
 * kept in a field that WriteChunk reads.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.SpecializedProperties;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class MediaDeletionWriter<TEntryMediaDto, TEntry> : IWriter<TEntryMediaDto, MediaToDelete<TEntry>>
        where TEntry : CatalogContentBase, IAssetContainer
        where TEntryMediaDto : IMediaDeletionDto
    {
        private readonly IContentRepository _contentRepository;
        private readonly IPipelineSettings _pipelineSettings;
        private IRuntimeProfilingItem _profilingItem;

        public MediaDeletionWriter(IContentRepository contentRepository, IPipelineSettings pipelineSettings)
        {
            _contentRepository = contentRepository;
            _pipelineSettings = pipelineSettings;
        }

        /// <summary>
        /// Not assigned in this class, so it is 0 unless a subclass overrides it; 0 or less falls
        /// back to the pipeline paging size.
        /// </summary>
        protected virtual int PagingSize { get; private set; }

        public IEnumerable<TransformedItem<TEntryMediaDto, MediaToDelete<TEntry>>> Write(ImportContext context,
            IEnumerable<TransformedItem<TEntryMediaDto, MediaToDelete<TEntry>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            _profilingItem = profilingItem;
            // With PagingSize 0 and a pipeline paging size of 100, 250 items become chunks of 100,
            // 100 and 50.
            var pagingSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;
            
            // SelectMany is lazy: nothing is saved or deleted until the result is enumerated, and
            // each chunk is written when enumeration reaches it.
            return transformedItems.ToChunks(pagingSize).SelectMany(
                x =>
                {
                    return WriteChunk(x.ToList());
                });
        }

        private IEnumerable<TransformedItem<TEntryMediaDto, MediaToDelete<TEntry>>> WriteChunk(IList<TransformedItem<TEntryMediaDto, MediaToDelete<TEntry>>> transformedItems)
        {
            List<TEntry> parentsToSave = new List<TEntry>();
            HashSet<ContentReference> assetLinksToDelete = new HashSet<ContentReference>();
            // Grouping by parent lets a parent losing several media be changed for all of them and
            // published once per chunk.
            foreach (var transformedItemGrouping in transformedItems.GroupBy(item => item.Target.Parent.ContentLink))
            {
                var transformedItem = transformedItemGrouping.FirstOrDefault();
                var parent = transformedItem?.Target.Parent;
                if (parent != null)
                {
                    foreach (var item in transformedItemGrouping)
                    {
                        // Matches ignoring the version id; First throws InvalidOperationException
                        // if the parent holds no media with that link.
                        CommerceMedia commerceMedia = parent.CommerceMediaCollection.First(media => media.AssetLink.CompareToIgnoreWorkID(item.Target.AssetLink));
                        parent.CommerceMediaCollection.Remove(commerceMedia);
                        assetLinksToDelete.Add(commerceMedia.AssetLink);
                    }
                    parentsToSave.Add(parent);
                }
            }

            // Parents are published before assets are deleted, so the saved items no longer refer
            // to the removed assets.
            foreach (TEntry parent in parentsToSave)
            {
                _profilingItem.Monitor(() =>
                {
                    Save(parent);
                });
            }

            foreach (ContentReference assetLink in assetLinksToDelete)
            {
                _profilingItem.MonitorStep(() =>
                {
                    Delete(assetLink);
                });
            }

            return transformedItems;
        }

        protected virtual void Save(TEntry parent)
        {
            _contentRepository.Save(parent, SaveAction.Publish, AccessLevel.NoAccess);
        }

        protected virtual void Delete(ContentReference assetLink)
        {
            _contentRepository.Delete(assetLink, false, AccessLevel.NoAccess);
        }
    }
}
