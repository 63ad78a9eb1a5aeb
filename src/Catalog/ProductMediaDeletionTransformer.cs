/*
 * Specialises the generic media-deletion transformer for media attached to products. It turns the
 * deletion record's parent id into a product code through the product code resolver.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductMediaDeletionTransformer<TEntryMediaDto, TProduct, TMedia> : MediaDeletionTransformer<TEntryMediaDto, TProduct, TMedia>
        where TEntryMediaDto : IMediaDeletionDto
        where TProduct : ProductContent
        where TMedia : MediaData, IMediaItem

    {
        private readonly IProductCodeResolver _productCodeResolver;
        /// <summary>
        /// All other dependencies go straight to the base constructor. This class keeps only the
        /// product code resolver.
        /// </summary>
        public ProductMediaDeletionTransformer(IContentRepository contentRepository, LanguageSelectorFactory languageSelectorFactory, ReferenceConverter referenceConverter, IPipelineSettings pipelineSettings, IProductCodeResolver productCodeResolver) : base(contentRepository, languageSelectorFactory, referenceConverter, pipelineSettings)
        {
            _productCodeResolver = productCodeResolver;
        }

        /// <summary>
        /// The base transformer gets the parent code through this override. ParentRecordId is
        /// mapped by the product resolver, so the code follows that resolver's format.
        /// </summary>
        protected override string ResolveParentCode(TEntryMediaDto mediaDeletion)
        {
            return _productCodeResolver.ResolveCode(mediaDeletion.ParentRecordId);
        }
    }
}
