/*
 * Loads every staged category document for the context's store, group, current set and language
 * under the given task name. Each document is deserialized into a category-tree DTO that keeps a
 * link to its source document. The DTOs are returned with the number of categories they hold in
 * total. The repository fetch is timed as one monitored operation, and each deserialization is
 * timed as a separate step.
 */
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using System;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryTreeReader<TCategoryTreeDto> : IReader<TCategoryTreeDto> where TCategoryTreeDto : class, ICategoryTreeDto, IStageable
    {
        private readonly IStagingRepository _stagingRepository;
        private readonly ISerializer _serializer;

        public CategoryTreeReader(IStagingRepository stagingRepository, ISerializer serializer)
        {
            _stagingRepository = stagingRepository ?? throw new ArgumentNullException(nameof(stagingRepository));
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        public ReadResult<TCategoryTreeDto> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
        {

            var stagingDocuments = profilingItem.Monitor(() => _stagingRepository.GetAllOfType(StagingType.Category, context.StoreId, taskName, context.Group, context.CurrentSet, context.Language));

            // ToArray runs all deserialization inside Read, so the steps are timed here, and the
            // Sum below walks the array instead of deserializing again.
            var categoryTreeDtos = stagingDocuments.Items.Select(stagingDocument => profilingItem.MonitorStep(() =>
            {
                var categoryTreeDto = _serializer.Deserialize<TCategoryTreeDto>(stagingDocument.Data);
                // Links each DTO back to the staging record it was read from.
                categoryTreeDto.Document = stagingDocument;
                return categoryTreeDto;
            })).ToArray();

            // The total counts categories, not documents: two trees holding 3 and 5 categories
            // give 8. Every DTO needs a non-null Categories collection, or this line throws.
            var totalCategoryCount = categoryTreeDtos.Sum(x => x.Categories.Count);

            return new ReadResult<TCategoryTreeDto>(categoryTreeDtos, totalCategoryCount);
        }
    }
}
