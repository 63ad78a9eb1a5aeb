/*
 * Turns staged product records into ProductDto objects for an import run. Read asks the staging
 * repository, inside profilingItem.Monitor, for every Product staging document that matches the
 * context's store, group, current set and language plus the task name. It returns those documents
 * as a lazy projection, each deserialized from its Data with the source document attached,
 * together with the repository's total count.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System;
    using System.Linq;

    using Prinerio.Storefront.Connector.Diagnostics;
    using Prinerio.Storefront.Connector.Common.Staging;

    public class ProductReader : IReader<ProductDto>
    {
        private readonly IStagingRepository _stagingRepository;

        private readonly ISerializer _serializer;

        /// <summary>
        /// Both dependencies are required; null for either throws ArgumentNullException before any
        /// field is assigned.
        /// </summary>
        public ProductReader(IStagingRepository stagingRepository, ISerializer serializer)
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
        public ReadResult<ProductDto> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
        {
            var results = profilingItem.Monitor(() => _stagingRepository.GetAllOfType(StagingType.Product, context.StoreId, taskName, context.Group, context.CurrentSet, context.Language));

            // The projection is deferred: deserialization and each MonitorStep happen only when
            // the caller enumerates the items, not when Read returns, while the repository query
            // above has already run.
            return new ReadResult<ProductDto>(
                results.Items.Select(stagingDocument => profilingItem.MonitorStep(
                    () =>
                        {
                            var productDto = _serializer.Deserialize<ProductDto>(stagingDocument.Data);
                            productDto.Document = stagingDocument;

                            return productDto;
                        })),
                results.TotalCount);
        }
    }
}
