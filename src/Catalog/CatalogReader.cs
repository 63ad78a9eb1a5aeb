/*
 * Loads every staged Store document for the import's store, task, group and current set, and turns
 * each into a StoreDto that keeps a link to its source staging document. The repository fetch is
 * timed as one monitored call, and its total count is passed along with the lazily built DTO
 * sequence.
 */
using System;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Common.Staging;


namespace Prinerio.Storefront.Connector.Catalog
{
	public class CatalogReader : IReader<StoreDto>
	{
	    private readonly IStagingRepository _stagingRepository;
	    private readonly ISerializer _serializer;

	    public CatalogReader(IStagingRepository stagingRepository, ISerializer serializer)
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

	    public ReadResult<StoreDto> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
	    {
            var storeData = profilingItem.Monitor(() => _stagingRepository.GetAllOfType(StagingType.Store, context.StoreId, taskName, context.Group, context.CurrentSet));
	        // Select is deferred, so each document is deserialized, and its MonitorStep recorded,
	        // only when the returned sequence is enumerated.
	        var stores = storeData.Items.Select(stagingDocument => profilingItem.MonitorStep(() =>
	        {
	            var store = _serializer.Deserialize<StoreDto>(stagingDocument.Data);
	            store.Document = stagingDocument;
	            return store;
	        }));

            return new ReadResult<StoreDto>(stores, storeData.TotalCount);
	    }
	}
}
