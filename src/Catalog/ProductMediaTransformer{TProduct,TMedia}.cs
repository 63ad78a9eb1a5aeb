/*
 * Supplies media for product content through the shared MediaTransformer pipeline. The base class
 * handles downloading, storage and the media hierarchy using the dependencies passed up to it.
 * This subclass only decides which catalog entry a media record belongs to: it turns the record's
 * RecordId into a code with the product code resolver.
 */
using System.Collections.Generic;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductMediaTransformer<TProduct, TMedia> : MediaTransformer<TProduct, TMedia> where TProduct : ProductContent where TMedia : MediaData, IMediaItem
    {
        private readonly IProductCodeResolver _productCodeResolver;

        /// <summary>
        /// The dependencies are forwarded in the base constructor's order. The product code
        /// resolver is kept only for ResolveCode.
        /// </summary>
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
            IMediaHierarchyService mediaHierarchyService) : base(
                referenceConverter,
                contentRepository,
                contentTypeRepository,
                contentMediaResolver,
                languageSelectorFactory,
                siteDefinition,
                mediaDownloaders,
                mediaStorage,
                mediaHierarchyService)
        {
            _productCodeResolver = productCodeResolver;
        }

        /// <summary>
        /// The base class calls this to map a media record to the code of the product it belongs
        /// to.
        /// </summary>
        protected override string ResolveCode(EntryMediaDto entryMediaDto)
        {
            return _productCodeResolver.ResolveCode(entryMediaDto.RecordId);
        }
    }
}
