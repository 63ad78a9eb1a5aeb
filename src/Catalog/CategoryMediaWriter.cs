/*
 * Specializes MediaWriter for category nodes, whose media belong to NodeContent items. The only
 * behavior added is how to find the content reference of the category a media item belongs to; all
 * other work is done by the base class with the services passed through the constructor.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Images;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.Framework.Blobs;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryMediaWriter<TEntryMediaDto, TCategory, TMedia> : MediaWriter<TEntryMediaDto, TCategory, TMedia>
        where TEntryMediaDto : IEntryMediaDto
        where TCategory : NodeContent
        where TMedia : MediaData
    {
        public CategoryMediaWriter(IBlobFactory blobFactory,
            IContentRepository contentRepository, IMediaStorage mediaStorage,
            LanguageSelectorFactory languageSelectorFactory, IMediaHierarchyService mediaHierarchyService) : base(blobFactory,
            contentRepository,
            mediaStorage, languageSelectorFactory, mediaHierarchyService)
        {
        }

        protected override ContentReference GetCategoryReference(TCategory entry)
        {
            return entry.ContentLink;
        }
    }
}
