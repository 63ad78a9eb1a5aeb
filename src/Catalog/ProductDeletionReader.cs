/*
 * Loads staged product-deletion documents for the context's store, group, current set and language
 * under the given task name. Each document is turned into a deletion DTO that carries its source
 * document. Deserialization is deferred: it runs, and is timed as a step, only when the caller
 * enumerates the result. It runs again on each later enumeration.
 */
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using System;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductDeletionReader<TProductDeletionDto> : IReader<TProductDeletionDto> where TProductDeletionDto : class,  IProductDeletionDto, IStageable
    {
        private readonly IStagingRepository _stagingRepository;
        private readonly ISerializer _serializer;

        public ProductDeletionReader(IStagingRepository stagingRepository, ISerializer serializer)
        {
            _stagingRepository = stagingRepository ?? throw new ArgumentNullException(nameof(stagingRepository));
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        public ReadResult<TProductDeletionDto> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
        {

            var result = profilingItem.Monitor(() => _stagingRepository.GetAllOfType(StagingType.ProductDeletion, context.StoreId, taskName, context.Group, context.CurrentSet, context.Language));

            // With no ToArray this stays a lazy query, so a deserialization failure appears when
            // the result is enumerated, not inside Read.
            var productDeletions = result.Items.Select(stagingDocument => profilingItem.MonitorStep(() =>
            {
                var productDeletionDto = _serializer.Deserialize<TProductDeletionDto>(stagingDocument.Data);
                productDeletionDto.Document = stagingDocument;
                return productDeletionDto;
            }));

            // The count comes from the repository's TotalCount, not from counting the deserialized
            // items.
            return new ReadResult<TProductDeletionDto>(productDeletions, result.TotalCount);

        }
    }
}
