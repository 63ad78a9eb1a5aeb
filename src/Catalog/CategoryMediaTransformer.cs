/*
 * Adapts the generic MediaTransformer to category nodes by filling in three hooks: the content
 * reference of a category, the code of a category DTO and the code of a loaded category. All other
 * work is passed to the base class through the services handed to its constructor.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Images;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryMediaTransformer<TEntryMediaDto, TCategory, TMedia> : MediaTransformer<TEntryMediaDto, TCategory, TMedia>
        where TEntryMediaDto : IEntryMediaDto
        where TCategory : NodeContent
        where TMedia : MediaData, IMediaItem
    {
        private readonly ICategoryCodeResolver _categoryCodeResolver;

        public CategoryMediaTransformer(ReferenceConverter referenceConverter, 
            IContentRepository contentRepository,
            IContentTypeRepository contentTypeRepository, 
            ContentMediaResolver contentMediaResolver,
            LanguageSelectorFactory languageSelectorFactory, 
            SiteDefinition siteDefinition,
            IEnumerable<IMediaDownloader> mediaDownloaders, 
            IMediaStorage mediaStorage,
            IMediaHierarchyService mediaHierarchyService,
            ICategoryCodeResolver categoryCodeResolver,
            IPipelineSettings pipelineSettings)
            : base(referenceConverter, contentRepository, contentTypeRepository, contentMediaResolver, languageSelectorFactory,
                siteDefinition, mediaDownloaders, mediaStorage, mediaHierarchyService, pipelineSettings)
        {
            _categoryCodeResolver = categoryCodeResolver;
        }

        /// <summary>
        /// The category's own ContentLink is used as is.
        /// </summary>
        protected override ContentReference GetCategoryReference(TCategory entry)
        {
            return entry.ContentLink;
        }

        /// <summary>
        /// The DTO carries only a RecordId, so the code is looked up through the category code
        /// resolver; what comes back for an unknown record is up to that resolver.
        /// </summary>
        protected override string ResolveCode(TEntryMediaDto entryMediaDto)
        {
            return _categoryCodeResolver.ResolveCode(entryMediaDto.RecordId);
        }

        /// <summary>
        /// A loaded category already carries its code, so no lookup is needed here.
        /// </summary>
        protected override string ResolveCode(TCategory entry)
        {
            return entry.Code;
        }
    }
}
