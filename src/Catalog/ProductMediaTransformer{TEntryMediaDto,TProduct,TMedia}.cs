/*
 * Media transformer for products. The base MediaTransformer receives every dependency, and this
 * class only decides how a code is obtained from an incoming media record and from a loaded
 * product. Both overrides feed the base class, which uses them wherever it needs an entry code.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductMediaTransformer<TEntryMediaDto, TProduct, TMedia> : MediaTransformer<TEntryMediaDto, TProduct, TMedia>
        where TEntryMediaDto : IEntryMediaDto
        where TProduct : ProductContent
        where TMedia : MediaData, IMediaItem
    {
        private readonly IProductCodeResolver _productCodeResolver;

        public ProductMediaTransformer(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            IContentTypeRepository contentTypeRepository,
            ContentMediaResolver contentMediaResolver,
            LanguageSelectorFactory languageSelectorFactory,
            IEnumerable<IMediaDownloader> mediaDownloaders,
            SiteDefinition siteDefinition,
            IMediaStorage mediaStorage,
            IProductCodeResolver productCodeResolver,
            IMediaHierarchyService mediaHierarchyService,
            IPipelineSettings pipelineSettings
            )
            : base(referenceConverter,
            contentRepository,
            contentTypeRepository,
            contentMediaResolver,
            languageSelectorFactory,
            siteDefinition,
            mediaDownloaders, 
            mediaStorage, 
            mediaHierarchyService,
            pipelineSettings)
        {
            _productCodeResolver = productCodeResolver;
        }

        /// <summary>
        /// The incoming record's ID becomes a code through the product code resolver, so lookups
        /// use product codes rather than variation codes.
        /// </summary>
        protected override string ResolveCode(TEntryMediaDto entryMediaDto)
        {
            return _productCodeResolver.ResolveCode(entryMediaDto.RecordId);
        }

        /// <summary>
        /// A loaded product already carries its catalog code, so that code is returned directly.
        /// </summary>
        protected override string ResolveCode(TProduct entry)
        {
            return entry.Code;
        }
    }
}
