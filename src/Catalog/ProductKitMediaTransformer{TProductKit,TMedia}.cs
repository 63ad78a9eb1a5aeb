/*
 * Supplies media for bundle content by reusing the shared MediaTransformer pipeline. The inherited
 * transformer does the downloading, storage and hierarchy work through the dependencies passed to
 * it. This subclass changes only one thing: how a media record's RecordId becomes a catalog entry
 * code. It asks the product kit code resolver, so bundle media attach to the same codes the
 * product kit transformer uses.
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
    public class ProductKitMediaTransformer<TProductKit, TMedia> : MediaTransformer<TProductKit, TMedia> where TProductKit : BundleContent where TMedia : MediaData, IMediaItem
    {
        private readonly IProductKitCodeResolver _productKitCodeResolver;

        /// <summary>
        /// The dependencies are forwarded to the base constructor in the base's order, which puts
        /// siteDefinition before mediaDownloaders. The code resolver is kept only for ResolveCode.
        /// </summary>
        public ProductKitMediaTransformer(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            IContentTypeRepository contentTypeRepository,
            ContentMediaResolver contentMediaResolver,
            LanguageSelectorFactory languageSelectorFactory,
            IEnumerable<IMediaDownloader> mediaDownloaders,
            SiteDefinition siteDefinition,
            IProductKitCodeResolver productKitCodeResolver,
            IMediaStorage mediaStorage,
            IMediaHierarchyService mediaHierarchyService)
            : base(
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
            _productKitCodeResolver = productKitCodeResolver;
        }

        /// <summary>
        /// The base class calls this to find which catalog entry a media record belongs to.
        /// </summary>
        protected override string ResolveCode(EntryMediaDto entryMediaDto)
        {
            return _productKitCodeResolver.ResolveCode(entryMediaDto.RecordId);
        }
    }
}
