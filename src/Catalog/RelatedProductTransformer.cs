/*
 * Turns related-product records into sets of associations to save. Records are handled in chunks
 * of 100. For each chunk, every record ID and related ID is resolved once to a content reference,
 * trying product codes, then variation codes, then product kit codes. Each record then starts from
 * the associations already stored for its source and adds or updates one association per related
 * record that resolved. Results are produced lazily, as the caller enumerates.
 */
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Mediachase.Commerce.Catalog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class RelatedProductTransformer : ITransformer<RelatedProductDto, RelatedProductToSave>
    {
        private const int ChunkSize = 100;
        private readonly ReferenceConverter _referenceConverter;
        private readonly IProductCodeResolver _productResolver;
        private readonly IVariationCodeResolver _variationResolver;
        private readonly IProductKitCodeResolver _productKitCodeResolver;
        private readonly ILinksRepository _linksRepository;

        /// <summary>
        /// Transform sets this field and TransformChunk reads it during enumeration, so pending
        /// results use the profiling item from the most recent Transform call.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;

        public RelatedProductTransformer(
            ReferenceConverter referenceConverter,
            ILinksRepository linksRepository,
            IProductCodeResolver productResolver,
            IVariationCodeResolver variationResolver,
            IProductKitCodeResolver productKitCodeResolver)
        {
            if (referenceConverter == null) throw new ArgumentNullException("referenceConverter");
            if (linksRepository == null) throw new ArgumentNullException("linksRepository");
            if (productResolver == null) throw new ArgumentNullException("productResolver");
            if (variationResolver == null) throw new ArgumentNullException("variationResolver");
            if (productKitCodeResolver == null) throw new ArgumentNullException("productKitCodeResolver");

            _referenceConverter = referenceConverter;
            _productResolver = productResolver;
            _variationResolver = variationResolver;
            _productKitCodeResolver = productKitCodeResolver;
            _linksRepository = linksRepository;
        }

        public IEnumerable<TransformedItem<RelatedProductDto, RelatedProductToSave>> Transform(ImportContext context, IEnumerable<RelatedProductDto> items,
            IRuntimeProfilingItem profilingItem)
        {
            _profilingItem = profilingItem;
            // Nothing is resolved until the returned sequence is enumerated. SelectMany runs
            // TransformChunk on each chunk as it is reached.
            return items.ToChunks(ChunkSize).SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<RelatedProductDto, RelatedProductToSave>> TransformChunk(IReadOnlyCollection<RelatedProductDto> relatedProductDtos)
        {
            // Resolving the whole chunk up front gives every record in it one shared lookup table.
            var contentReferences = _profilingItem.Monitor(() => GetContentReferences(relatedProductDtos));

            return relatedProductDtos.Select(relatedProductDto => _profilingItem.MonitorStep(() => TransformRelatedProduct(relatedProductDto, contentReferences)));
        }

        private Dictionary<string, ContentReference> GetContentReferences(IReadOnlyCollection<RelatedProductDto> relatedProductDtos)
        {
            var dictionary = new Dictionary<string, ContentReference>();

            // A record's own ID and the IDs it relates to go into one list, and Distinct means
            // each ID is resolved only once per chunk.
            var ids = relatedProductDtos.Select(x => x.RecordId)
                .Concat(relatedProductDtos.SelectMany(x => x.ProductRelations.Select(y => y.RelatedProductRecordId))).Distinct()
                .ToList();

            foreach (var id in ids)
            {
                var contentReference = TryResolveContentReference(id);
                // IDs that resolve to an empty reference are left out, so relations pointing to
                // them are filtered out later.
                if (!contentReference.IsEmpty()) dictionary.Add(id, contentReference);
            }
            return dictionary;
        }

        private ContentReference TryResolveContentReference(string id)
        {
            var contentLink = _referenceConverter.GetContentLink(_productResolver.ResolveCode(id));

            // An ID of 0 means the code did not resolve. Example: an ID that is only a variation
            // code gives 0 here and a nonzero link from the variation lookup, and that link is
            // returned. If no lookup matches, the product kit result, with ID 0, is returned.
            if (contentLink.ID != 0) return contentLink;

            contentLink = _referenceConverter.GetContentLink(_variationResolver.ResolveCode(id));

            if (contentLink.ID == 0)
                contentLink = _referenceConverter.GetContentLink(_productKitCodeResolver.ResolveCode(id));

            return contentLink;
        }

        private TransformedItem<RelatedProductDto, RelatedProductToSave> TransformRelatedProduct(RelatedProductDto sourceRelatedProductDto,
            IDictionary<string, ContentReference> contentReferences)
        {
            var source = contentReferences.GetValueOrDefault(sourceRelatedProductDto.RecordId);

            var relationInfos = sourceRelatedProductDto.ProductRelations
                .Where(x => contentReferences.GetValueOrDefault(x.RelatedProductRecordId) != null)
                .Select(x => new {ContentReference = contentReferences.GetValueOrDefault(x.RelatedProductRecordId), RelationName = x.RelationName});

            // Stored associations stay in the list even when the record no longer names their
            // target.
            var destinationAssociations = _linksRepository.GetAssociations(source).ToList();

            foreach (var target in relationInfos)
            {
                // An association already stored for this source and target is updated in place;
                // otherwise a new one is created. Either way it gets Type Default and the relation
                // name as its group.
                var destination = destinationAssociations.FirstOrDefault(x => x.Source == source && x.Target == target.ContentReference) ?? new Association();
                destination.Target = target.ContentReference;
                destination.Type = new AssociationType {Id = "Default"};
                destination.Group = new AssociationGroup {Name = target.RelationName};

                // Only new associations, whose Source is unset, are appended, since matched ones
                // are already in the list. Source is not set on them here; it is passed to
                // RelatedProductToSave together with the list.
                if (destination.Source == null || destination.Source.IsEmpty()) destinationAssociations.Add(destination);
            }

            var productRelationToSave = new RelatedProductToSave(source, destinationAssociations);

            return new TransformedItem<RelatedProductDto, RelatedProductToSave>(sourceRelatedProductDto, productRelationToSave);
        }
    }
}
