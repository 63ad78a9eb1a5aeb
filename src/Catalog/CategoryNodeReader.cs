/*
 * Reads the staged category records for one import slice, keyed by the store, task, group, set and
 * language from the context. It exposes them as DTOs together with the total count reported by the
 * staging repository.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System;
    using System.Linq;

    using Prinerio.Storefront.Connector.Common;
    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Common.Staging;
    using Prinerio.Storefront.Connector.Diagnostics;

    public class CategoryNodeReader<TCategoryNodeDto> : IReader<TCategoryNodeDto>
        where TCategoryNodeDto : class, ICategoryNodeDto, IStageable
    {
        private readonly IStagingRepository _stagingRepository;
        private readonly ISerializer _serializer;

        public CategoryNodeReader(IStagingRepository stagingRepository, ISerializer serializer)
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

        public ReadResult<TCategoryNodeDto> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
        {
            // Only this query is timed as a whole; the work for each record is timed step by step
            // below.
            var categoryNodeStagingDto = profilingItem.Monitor(() => _stagingRepository.GetAllOfType(StagingType.CategoryNode, context.StoreId, taskName, context.Group, context.CurrentSet, context.Language));

            // Deserialization is deferred: each staging document becomes a DTO only when the
            // sequence is enumerated, and enumerating it twice deserializes twice and yields new
            // objects.
            return new ReadResult<TCategoryNodeDto>(
                categoryNodeStagingDto.Items.Select(stagingDocument =>
                    profilingItem.MonitorStep(() =>
                    {
                        var categoryNode = _serializer.Deserialize<TCategoryNodeDto>(stagingDocument.Data);
                        categoryNode.Document = stagingDocument;

                        return categoryNode;
                    })),
                categoryNodeStagingDto.TotalCount);
        }
    }
}
