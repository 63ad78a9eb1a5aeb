/*
 * Specialises the generic media-deletion transformer for media attached to variations. It turns
 * the deletion record's parent id into a variation code through the variation code resolver.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class VariationMediaDeletionTransformer<TEntryMediaDto, TVariation, TMedia> : MediaDeletionTransformer<TEntryMediaDto, TVariation, TMedia>
        where TEntryMediaDto : IMediaDeletionDto
        where TVariation : VariationContent
        where TMedia : MediaData, IMediaItem

    {
        private readonly IVariationCodeResolver _variationCodeResolver;
        /// <summary>
        /// All other dependencies go straight to the base constructor. This class keeps only the
        /// variation code resolver.
        /// </summary>
        public VariationMediaDeletionTransformer(IContentRepository contentRepository, LanguageSelectorFactory languageSelectorFactory, ReferenceConverter referenceConverter, IPipelineSettings pipelineSettings, IVariationCodeResolver variationCodeResolver) : base(contentRepository, languageSelectorFactory, referenceConverter, pipelineSettings)
        {
            _variationCodeResolver = variationCodeResolver;
        }

        /// <summary>
        /// The base transformer gets the parent code through this override. ParentRecordId is
        /// mapped by the variation resolver, so the code follows that resolver's format.
        /// </summary>
        protected override string ResolveParentCode(TEntryMediaDto mediaDeletion)
        {
            return _variationCodeResolver.ResolveCode(mediaDeletion.ParentRecordId);
        }
    }
}
