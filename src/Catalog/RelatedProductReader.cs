/*
 * Collects the relation lists of staged products and product kits as RelatedProductDto items. Read
 * runs two staging queries, each timed by profilingItem.Monitor and filtered by the context's
 * store, group, current set, language and the task name: one for Product documents and one for
 * ProductKit documents. Each document is deserialized as ProductDto or ProductKitDto, only its
 * RecordId and Relations are copied into a new RelatedProductDto, and the source document is
 * attached.
 */
using System;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class RelatedProductReader : IReader<RelatedProductDto>
    {
        private readonly IStagingRepository _stagingRepository;
        private readonly ISerializer _serializer;

        public RelatedProductReader(IStagingRepository stagingRepository, ISerializer serializer)
        {
            if (stagingRepository == null)
            {
                throw new ArgumentNullException("stagingRepository");
            }
            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }

            _stagingRepository = stagingRepository;
            _serializer = serializer;
        }

        public ReadResult<RelatedProductDto> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
        {
            var productResult = profilingItem.Monitor(() => _stagingRepository.GetAllOfType(StagingType.Product, context.StoreId, taskName, context.Group, context.CurrentSet, context.Language));
            var productKitResult = profilingItem.Monitor(() => _stagingRepository.GetAllOfType(StagingType.ProductKit, context.StoreId, taskName, context.Group, context.CurrentSet, context.Language));
            // Both queries run immediately, but the per-document conversion is deferred until the
            // items are enumerated, each inside its own MonitorStep; product items come first,
            // then kit items.
            var items = productResult.Items.Select(stagingDocument => profilingItem.MonitorStep(() =>
                {
                    var item = GetRelatedProductDtoFromProductDto(stagingDocument);
                    item.Document = stagingDocument;
                    return item;
                }))
                .Concat(productKitResult.Items.Select(stagingDocument => profilingItem.MonitorStep(() =>
                {
                    var item = GetRelatedProductDtoFromProductKitDto(stagingDocument);
                    item.Document = stagingDocument;
                    return item;
                }))).Where(x => x != null);
            // The total is the sum of both queries' counts, for example 40 products and 5 kits
            // give 45.
            return new ReadResult<RelatedProductDto>(items,
                productResult.TotalCount + productKitResult.TotalCount);
        }

        /// <summary>
        /// Everything in the product DTO besides RecordId and Relations is dropped.
        /// </summary>
        private RelatedProductDto GetRelatedProductDtoFromProductDto(StagingDocument stagingDocument)
        {
            var productDto = _serializer.Deserialize<ProductDto>(stagingDocument.Data);
            return new RelatedProductDto
            {
                RecordId = productDto.RecordId,
                ProductRelations = productDto.Relations
            };
        }

        private RelatedProductDto GetRelatedProductDtoFromProductKitDto(StagingDocument stagingDocument)
        {
            var productKitDto = _serializer.Deserialize<ProductKitDto>(stagingDocument.Data);
            return new RelatedProductDto
            {
                RecordId = productKitDto.RecordId,
                ProductRelations = productKitDto.Relations
            };
        }
    }
}
