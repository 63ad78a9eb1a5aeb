/*
 * Turns related-product DTOs into the set of associations to save for each source product.
 * Transform splits the items into chunks, and for each chunk GetContentReferences first resolves
 * every id involved, both source products and relation targets, into a shared dictionary.
 * TransformRelatedProduct then builds each item's associations from that dictionary, reusing
 * stored associations that already link the same source and target. Unresolved sources are logged
 * and skipped, and unresolved targets are dropped. The profiling item is kept in a field that
 * every chunk reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Logging;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using EPiServer.Logging;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class RelatedProductTransformer<TRelatedProductDto> : ITransformer<TRelatedProductDto, RelatedProductToSave> where TRelatedProductDto : IRelatedProductDto
    {
        private readonly ReferenceConverter _referenceConverter;
        private readonly IProductCodeResolver _productResolver;
        private readonly IVariationCodeResolver _variationResolver;
        private readonly IProductKitCodeResolver _productKitCodeResolver;
        private readonly IPipelineSettings _pipelineSettings;
        private readonly IAssociationRepository _associationRepository;
        private readonly ILogger _logger;
        private IRuntimeProfilingItem _profilingItem;

        public RelatedProductTransformer(ReferenceConverter referenceConverter, IAssociationRepository associationRepository, IProductCodeResolver productResolver, IVariationCodeResolver variationResolver, IProductKitCodeResolver productKitCodeResolver, IPipelineSettings pipelineSettings, IStorefrontLoggerFactory storefrontLoggerFactory)
        {
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
            _productResolver = productResolver ?? throw new ArgumentNullException(nameof(productResolver));
            _variationResolver = variationResolver ?? throw new ArgumentNullException(nameof(variationResolver));
            _productKitCodeResolver = productKitCodeResolver ?? throw new ArgumentNullException(nameof(productKitCodeResolver));
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            _associationRepository = associationRepository ?? throw new ArgumentNullException(nameof(associationRepository));

            if (storefrontLoggerFactory == null)
            {
                throw new ArgumentNullException(nameof(storefrontLoggerFactory));
            }

            _logger = storefrontLoggerFactory.ProgressLogger;
        }

        /// <summary>
        /// Stays 0 because nothing calls the private setter; a subclass can override it with a
        /// positive value to replace the pipeline paging size.
        /// </summary>
        protected virtual int PagingSize { get; private set; }

        public IEnumerable<TransformedItem<TRelatedProductDto, RelatedProductToSave>> Transform(ImportContext context, IEnumerable<TRelatedProductDto> items, IRuntimeProfilingItem profilingItem)
        {
            _profilingItem = profilingItem;
            // A PagingSize of 0 or less falls back to the pipeline setting.
            int chunkSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;

            // SelectMany is lazy, so each chunk is resolved and transformed only when the caller
            // enumerates; _profilingItem is assigned right away because this method is not an
            // iterator.
            return items.ToChunks(chunkSize).SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TRelatedProductDto, RelatedProductToSave>> TransformChunk(IReadOnlyCollection<TRelatedProductDto> relatedProductDtos)
        {
            // References for the whole chunk are resolved once, so each DTO's lookups below read
            // the dictionary instead of calling the converter again.
            var contentReferences = _profilingItem.Monitor(() => GetContentReferences(relatedProductDtos));

            // TransformRelatedProduct returns null for an unresolved source, and those items are
            // filtered out here.
            return relatedProductDtos
                .Select(relatedProductDto => _profilingItem.MonitorStep(() => TransformRelatedProduct(relatedProductDto, contentReferences)))
                .Where(transformedRelatedProduct => transformedRelatedProduct != null);
        }

        private Dictionary<string, ContentReference> GetContentReferences(IReadOnlyCollection<TRelatedProductDto> relatedProductDtos)
        {
            Dictionary<string, ContentReference> contentReferences = new Dictionary<string, ContentReference>();

            // Source ids and all related-product ids are merged and de-duplicated, so Add below
            // never receives a duplicate key.
            List<string> productIds = relatedProductDtos.Select(x => x.RecordId)
                .Concat(relatedProductDtos.SelectMany(x => x.ProductRelations.Select(y => y.RelatedProductRecordId))).Distinct().ToList();

            foreach (string id in productIds)
            {
                ContentReference contentReference = TryResolveContentReference(id);
                // Ids that resolve to no content are left out of the dictionary, and later steps
                // treat a missing key as a missing product.
                if (!contentReference.IsEmpty())
                {
                    contentReferences.Add(id, contentReference);
                }
            }

            return contentReferences;
        }

        private ContentReference TryResolveContentReference(string id)
        {
            // An ID of 0 means the code mapped to no content. The id is tried as a product code,
            // then as a variation code, then as a product kit code. The first non-zero match is
            // returned; if none matches, the kit lookup result is returned.
            var resultContentLink = _referenceConverter.GetContentLink(_productResolver.ResolveCode(id));
            if (resultContentLink.ID != 0)
            {
                return resultContentLink;
            }

            resultContentLink = _referenceConverter.GetContentLink(_variationResolver.ResolveCode(id));
            if (resultContentLink.ID == 0)
            {
                resultContentLink = _referenceConverter.GetContentLink(_productKitCodeResolver.ResolveCode(id));
            }

            return resultContentLink;
        }

        private TransformedItem<TRelatedProductDto, RelatedProductToSave> TransformRelatedProduct(TRelatedProductDto sourceRelatedProductDto, IDictionary<string, ContentReference> contentReferences)
        {
            // GetValueOrDefault returns null for an id that was not resolved, which marks the
            // source product as absent.
            var source = contentReferences.GetValueOrDefault(sourceRelatedProductDto.RecordId);
            if (source == null)
            {
                _logger.Warning($"Will not import product relations for product with id {sourceRelatedProductDto.RecordId}." + "The product does not exist in Episerver");
                return null;
            }

            // Relations whose related product was not resolved are dropped without a log entry;
            // only a missing source is warned about.
            var targets = sourceRelatedProductDto.ProductRelations
                .Where(x => contentReferences.GetValueOrDefault(x.RelatedProductRecordId) != null)
                .Select(x => new { ContentReference = contentReferences.GetValueOrDefault(x.RelatedProductRecordId), x.RelationName });

            List<Association> existingAssociations = _associationRepository.GetAssociations(source).ToList();
            List<Association> resultingAssociations = new List<Association>();

            foreach (var target in targets)
            {
                // A stored association with the same source and target, compared without work id,
                // is reused so that it is updated rather than duplicated; otherwise a new one is
                // created. Source is not set here, and the writer assigns it.
                var association = existingAssociations.FirstOrDefault(x => x.Source != null && x.Source.CompareToIgnoreWorkID(source) && x.Target.CompareToIgnoreWorkID(target.ContentReference)) ?? new Association();
                resultingAssociations.Add(association);
                association.Target = target.ContentReference;
                // Type and group are overwritten on reused associations too, so a changed relation
                // name replaces the stored group.
                association.Type = new AssociationType { Id = "Default" };
                association.Group = new AssociationGroup { Name = target.RelationName };
            }

            var relatedProductToSave = new RelatedProductToSave(source, resultingAssociations);

            return new TransformedItem<TRelatedProductDto, RelatedProductToSave>(sourceRelatedProductDto, relatedProductToSave);
        }
    }
}
