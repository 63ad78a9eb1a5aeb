/*
 * Adapts MediaTransformer to variations by giving it two ways to get an entry code: one from an
 * incoming media DTO and one from an existing variation. All other work is passed to the base
 * class unchanged. The DTO side passes RecordId through the variation code resolver, and the
 * content side uses the variation's stored Code as is.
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
    public class VariationMediaTransformer<TEntryMediaDto, TVariation, TMedia> : MediaTransformer<TEntryMediaDto, TVariation, TMedia>
        where TEntryMediaDto : IEntryMediaDto
        where TVariation : VariationContent
        where TMedia : MediaData, IMediaItem
    {
        private readonly IVariationCodeResolver _variationCodeResolver;

        public VariationMediaTransformer(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            IContentTypeRepository contentTypeRepository,
            ContentMediaResolver contentMediaResolver,
            LanguageSelectorFactory languageSelectorFactory,
            SiteDefinition siteDefinition,
            IEnumerable<IMediaDownloader> mediaDownloaders,
            IVariationCodeResolver variationCodeResolver,
            IMediaStorage mediaStorage,
            IMediaHierarchyService mediaHierarchyService,
            IPipelineSettings pipelineSettings)
            : base(
                  referenceConverter,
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
            // Stored as given, without the null check the base parameters pass through. It is
            // first used when a DTO code is resolved.
            _variationCodeResolver = variationCodeResolver;
        }

        protected override string ResolveCode(TEntryMediaDto entryMediaDto)
        {
            // The DTO's RecordId, not DistinctProductVariantId, is what gets resolved to a
            // variation code here.
            return _variationCodeResolver.ResolveCode(entryMediaDto.RecordId);
        }

        protected override string ResolveCode(TVariation entry)
        {
            // An existing variation already carries its resolved code, so no resolver is needed.
            return entry.Code;
        }
    }
}
