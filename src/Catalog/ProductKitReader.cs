/*
 * Loads staged product kit documents for the current store, task, group, set and language, and
 * turns each into a ProductKitDto with its staging document attached. The query runs once when
 * Read is called. Deserialization waits until the returned items are enumerated.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System;
    using System.Linq;

    using Prinerio.Storefront.Connector.Diagnostics;
    using Prinerio.Storefront.Connector.Common.Staging;

    public class ProductKitReader : IReader<ProductKitDto>
    {
        private readonly IStagingRepository _stagingRepository;

        private readonly ISerializer _serializer;

        public ProductKitReader(IStagingRepository stagingRepository, ISerializer serializer)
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

        /// <param name="context">The context.</param>
        /// <param name="taskName">Name of the task.</param>
        public ReadResult<ProductKitDto> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
        {
            // Unlike MediaReader, this query also passes context.Language.
            var results = profilingItem.Monitor(
                () =>
                    _stagingRepository.GetAllOfType(
                        StagingType.ProductKit,
                        context.StoreId,
                        taskName,
                        context.Group,
                        context.CurrentSet,
                        context.Language));

            return new ReadResult<ProductKitDto>(
                results.Items.Select(stagingDocument => profilingItem.MonitorStep(
                    () =>
                        {
                            var productKitDto = _serializer.Deserialize<ProductKitDto>(stagingDocument.Data);
                            // Document is not part of the JSON, so it is set after deserializing.
                            productKitDto.Document = stagingDocument;

                            return productKitDto;
                        })),
                results.TotalCount);
        }
    }
}
