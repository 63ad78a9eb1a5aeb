/*
 * Reads staged product kit documents for the current import and deserializes them into DTOs. The
 * staging query is keyed by store, task name, group, current set and language, and it runs eagerly
 * inside a profiling monitor. Deserialization is deferred: each document becomes a DTO, timed as a
 * profiling step, only when the items are enumerated.
 */
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using System.Linq;
using System;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductKitReader<TProductKitDto> : IReader<TProductKitDto>
        where TProductKitDto : class, IStageable, IProductKitDto
    {
        private readonly IStagingRepository _stagingRepository;
        private readonly ISerializer _serializer;

        public ProductKitReader(
            IStagingRepository stagingRepository,
            ISerializer serializer)
        {
            if (stagingRepository == null)
            {
                throw new ArgumentNullException(nameof(stagingRepository));
            }

            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            _stagingRepository = stagingRepository;
            _serializer = serializer;
        }

        public ReadResult<TProductKitDto> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
        {
            // The fetch happens here, and documents.TotalCount is passed on beside the deferred
            // items.
            var documents = profilingItem.Monitor(() => _stagingRepository.GetAllOfType(StagingType.ProductKit, context.StoreId, taskName, context.Group, context.CurrentSet, context.Language));
            // Each enumeration of the items deserializes them again, creating new DTO instances
            // each time.
            return new ReadResult<TProductKitDto>(
                documents.Items.Select(stagingDocument => profilingItem.MonitorStep(() =>
                {
                    var productKitDto = _serializer.Deserialize<TProductKitDto>(stagingDocument.Data);
                    // The source staging document is attached to the DTO, so the DTO carries the
                    // document it was read from.
                    productKitDto.Document = stagingDocument;
                    return productKitDto;
                })), documents.TotalCount);
        }
    }
}
