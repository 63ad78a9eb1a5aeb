/*
 * Reads the staged store documents for one import run and deserializes each into a store DTO for
 * the pipeline. The repository query runs at once, but deserialization is deferred until the
 * caller enumerates the stores.
 */
using System;
using System.Linq;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CatalogReader<TStoreDto> : IReader<TStoreDto> where TStoreDto : class, IStoreDto, IStageable
    {
        private readonly IStagingRepository _stagingRepository;
        private readonly ISerializer _serializer;

        public CatalogReader(IStagingRepository stagingRepository, ISerializer serializer)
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

        public ReadResult<TStoreDto> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
        {
            // Filters by store, task name, group and current set, so only documents staged for
            // this run are read.
            var stagedDocuments = profilingItem.Monitor(() => _stagingRepository.GetAllOfType(StagingType.Store, context.StoreId, taskName, context.Group, context.CurrentSet));

            // The Select is lazy, so each enumeration of the result deserializes again and creates
            // new DTO instances.
            var stores = stagedDocuments.Items.Select(stagingDocument => profilingItem.MonitorStep(() =>
            {
                var item = _serializer.Deserialize<TStoreDto>(stagingDocument.Data);
                // Attaching the staging document lets later steps reach the record the DTO came
                // from.
                item.Document = stagingDocument;

                return item;
            }));

            // TotalCount comes from the repository, not from counting the lazy sequence.
            return new ReadResult<TStoreDto>(stores, stagedDocuments.TotalCount);
        }
    }
}
