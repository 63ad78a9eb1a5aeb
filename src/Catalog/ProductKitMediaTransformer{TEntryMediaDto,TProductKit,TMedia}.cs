/*
 * Specializes the media transformer for product kits. It forwards all shared dependencies to the
 * base class and supplies the two code lookups the base class calls. The code for a DTO is derived
 * from its record ID through the kit code resolver, which adds the store suffix. The code for an
 * existing kit is read directly from its Code property.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using Mediachase.Commerce;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Catalog.Managers;
using EPiServer.Commerce.SpecializedProperties;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductKitMediaTransformer<TEntryMediaDto, TProductKit, TMedia> : MediaTransformer<TEntryMediaDto, TProductKit, TMedia>
        where TEntryMediaDto : IEntryMediaDto
        where TProductKit : BundleContent
        where TMedia : MediaData, IMediaItem
    {
        private readonly IProductKitCodeResolver _productKitCodeResolver;

        /// <summary>
        /// The base constructor takes siteDefinition before mediaDownloaders, so this constructor
        /// reorders them when it passes them on.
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
            IMediaHierarchyService mediaHierarchyService,
            IPipelineSettings pipelineSettings) :
            base(referenceConverter, contentRepository, contentTypeRepository, contentMediaResolver, languageSelectorFactory, siteDefinition, mediaDownloaders, mediaStorage, mediaHierarchyService, pipelineSettings)

        {
            _productKitCodeResolver = productKitCodeResolver;
        }

        /// <summary>
        /// With store ID "S", record ID "K9" gives code "K9_S".
        /// </summary>
        protected override string ResolveCode(TEntryMediaDto entryMediaDto)
        {
            return _productKitCodeResolver.ResolveCode(entryMediaDto.RecordId);
        }

        /// <summary>
        /// An existing kit already holds its full code, so no suffix is added.
        /// </summary>
        protected override string ResolveCode(TProductKit entry)
        {
            return entry.Code;
        }
    }
}
