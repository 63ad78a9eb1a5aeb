/*
 * Loads staged price set documents for the context's store, task, group, set and language and
 * deserializes each into a TPriceSet that keeps a reference to its staging document.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System;
    using System.Linq;

    using Prinerio.Storefront.Connector.Common;
    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Common.Staging;
    using Prinerio.Storefront.Connector.Diagnostics;

    public class PriceReader<TPriceSet> : IReader<TPriceSet>
        where TPriceSet : class, IPriceSetDto, IStageable
    {
        private readonly IStagingRepository _stagingRepository;
        private readonly ISerializer _serializer;

        public PriceReader(IStagingRepository stagingRepository, ISerializer serializer)
        {
            // Both dependencies are required; a null argument fails at construction.
            this._stagingRepository = stagingRepository ?? throw new ArgumentNullException("stagingRepository");
            this._serializer = serializer ?? throw new ArgumentNullException("serializer");
        }

        public ReadResult<TPriceSet> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
        {
            var stagingDocumentsResult = profilingItem.Monitor(() => this._stagingRepository.GetAllOfType(StagingType.PriceSetDto, context.StoreId, taskName, context.Group, context.CurrentSet, context.Language));
            // Deserialization happens lazily, one profiled step per document as the items are
            // enumerated; TotalCount comes from the repository result rather than from counting
            // the items.
            return new ReadResult<TPriceSet>(stagingDocumentsResult.Items.Select(stagingDocument => profilingItem.MonitorStep(() => { var dto = this._serializer.Deserialize<TPriceSet>(stagingDocument.Data); dto.Document = stagingDocument; return dto; })), stagingDocumentsResult.TotalCount);
        }
    }
}
