using System.Collections.Generic;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    /// <summary>
    /// Media transformer for variations.
    /// </summary>
    /// <typeparam name="TVariation">The variation type.</typeparam>
    /// <typeparam name="TMedia">The media type.</typeparam>
    public class VariationMediaTransformer<TVariation, TMedia> : MediaTransformer<TVariation, TMedia>
        where TVariation : VariationContent
        where TMedia : MediaData, IMediaItem
    {
        /// <summary>
        /// Only the variation code resolver is kept here; every other constructor dependency goes
        /// straight to the base transformer.
        /// </summary>
        private readonly IVariationCodeResolver _variationCodeResolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="VariationMediaTransformer{TVariation,TMedia}"/> class.
        /// </summary>
        /// <param name="referenceConverter">Reference converter.</param>
        /// <param name="contentRepository">Content repository.</param>
        /// <param name="contentTypeRepository">Content type repository.</param>
        /// <param name="contentMediaResolver">Content media resolver.</param>
        /// <param name="languageSelectorFactory">Language selector factory.</param>
        /// <param name="siteDefinition">Site definition.</param>
        /// <param name="mediaDownloaders">Media downloaders.</param>
        /// <param name="variationCodeResolver">Variation code resolver.</param>
        /// <param name="mediaStorage">The media storage.</param>
        /// <param name="mediaHierarchyService">The media hierarchy service.</param>
        public VariationMediaTransformer(ReferenceConverter referenceConverter, IContentRepository contentRepository, 
            IContentTypeRepository contentTypeRepository, ContentMediaResolver contentMediaResolver, 
            LanguageSelectorFactory languageSelectorFactory, SiteDefinition siteDefinition, 
            IEnumerable<IMediaDownloader> mediaDownloaders, IVariationCodeResolver variationCodeResolver, IMediaStorage mediaStorage, IMediaHierarchyService mediaHierarchyService)
            :base(referenceConverter, contentRepository, contentTypeRepository, contentMediaResolver, languageSelectorFactory, 
                siteDefinition,  mediaDownloaders, mediaStorage, mediaHierarchyService)
        {
            // Stored as given with no null check, so a missing resolver only shows up when
            // ResolveCode first runs, as a NullReferenceException.
            _variationCodeResolver = variationCodeResolver;
        }

        /// <summary>
        /// Resolves the code.
        /// </summary>
        /// <param name="entryMediaDto">The entry media Dto.</param>
        /// <returns>The code.</returns>
        protected override string ResolveCode(EntryMediaDto entryMediaDto)
        {
            // The media row's RecordId is the only input used, so the code this media is filed
            // under depends wholly on the injected resolver and not on any other field of the row.
            return _variationCodeResolver.ResolveCode(entryMediaDto.RecordId);
        }
    }
}
