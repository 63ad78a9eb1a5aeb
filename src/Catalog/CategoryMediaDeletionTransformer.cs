/*
 * Specialises the generic media-deletion transformer for media attached to catalog nodes. It turns
 * the deletion record's parent id into a category code through the category code resolver.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryMediaDeletionTransformer<TEntryMediaDto, TNode, TMedia> : MediaDeletionTransformer<TEntryMediaDto, TNode, TMedia>
        where TEntryMediaDto : IMediaDeletionDto
        where TNode : NodeContent
        where TMedia : MediaData, IMediaItem

    {
        private readonly ICategoryCodeResolver _categoryCodeResolver;
        /// <summary>
        /// All other dependencies go straight to the base constructor. This class keeps only the
        /// category code resolver.
        /// </summary>
        public CategoryMediaDeletionTransformer(IContentRepository contentRepository, LanguageSelectorFactory languageSelectorFactory, ReferenceConverter referenceConverter, IPipelineSettings pipelineSettings, ICategoryCodeResolver categoryCodeResolver) : base(contentRepository, languageSelectorFactory, referenceConverter, pipelineSettings)
        {
            _categoryCodeResolver = categoryCodeResolver;
        }

        /// <summary>
        /// The base transformer gets the parent code through this override. ParentRecordId is
        /// mapped by the category resolver, so the code follows that resolver's format.
        /// </summary>
        protected override string ResolveParentCode(TEntryMediaDto mediaDeletion)
        {
            return _categoryCodeResolver.ResolveCode(mediaDeletion.ParentRecordId);
        }
    }
}
