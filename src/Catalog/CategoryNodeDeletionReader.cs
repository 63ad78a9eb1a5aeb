/*
 * Loads the staged category deletion records for the current import slice (store, task, group, set
 * and language) and turns each stored document into its DTO, keeping a reference to the document
 * it came from.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System;
    using System.Linq;
    using Prinerio.Storefront.Connector.Common;
    using Prinerio.Storefront.Connector.Common.Staging;
    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Diagnostics;

    public class CategoryNodeDeletionReader<TCategoryNodeDeletionDto> : IReader<TCategoryNodeDeletionDto> where TCategoryNodeDeletionDto : class, ICategoryNodeDeletionDto, IStageable
    {
        private readonly IStagingRepository _stagingRepository;
        private readonly ISerializer _serializer;

        public CategoryNodeDeletionReader(IStagingRepository stagingRepository, ISerializer serializer)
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

        public ReadResult<TCategoryNodeDeletionDto> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
        {
            // The staging query runs once, here, under the profiler; the total count comes from
            // that result, not from counting the items.
            var categoryNodeDeletionStagingDto = profilingItem.Monitor(() => _stagingRepository.GetAllOfType(StagingType.CategoryNodeDeletion, context.StoreId, taskName, context.Group, context.CurrentSet, context.Language));

            // Select is lazy, so each record is deserialized, and timed as one step, only when the
            // caller enumerates, and again on every further enumeration.
            return new ReadResult<TCategoryNodeDeletionDto>(
                categoryNodeDeletionStagingDto.Items.Select(stagingDocument =>
                    profilingItem.MonitorStep(() =>
                    {
                        var categoryNodeDeletion = _serializer.Deserialize<TCategoryNodeDeletionDto>(stagingDocument.Data);
                        categoryNodeDeletion.Document = stagingDocument;

                        return categoryNodeDeletion;
                    })),
                categoryNodeDeletionStagingDto.TotalCount);
        }
    }
}
