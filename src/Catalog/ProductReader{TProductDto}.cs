/*
 * Generic form of the product reader. Read fetches every Product staging document for the
 * context's store, group, current set, language and the given task name, timing the fetch with
 * profilingItem.Monitor, and lazily deserializes each document's Data into TProductDto. The
 * deserialized object then gets its source staging document assigned to Document. The constraints
 * require a reference type implementing IProductDto, IStageable and IHasListings.
 */
using System;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductReader<TProductDto> : IReader<TProductDto> where TProductDto : class, IProductDto, IStageable, IHasListings
    {
        private readonly IStagingRepository _stagingRepository;
        private readonly ISerializer _serializer;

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

        public ReadResult<TProductDto> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
        {
            var result = profilingItem.Monitor(() => _stagingRepository.GetAllOfType(StagingType.Product, context.StoreId, taskName, context.Group, context.CurrentSet, context.Language));
            // Items are projected lazily, so each deserialization runs inside its own MonitorStep
            // only when the caller enumerates them; TotalCount comes from the repository query,
            // not from counting items.
            return new ReadResult<TProductDto>(
                result.Items.Select(stagingDocument => profilingItem.MonitorStep(() =>
                {
                    var productDto = this._serializer.Deserialize<TProductDto>(stagingDocument.Data);
                    productDto.Document = stagingDocument;
                    return productDto;
                })),
                result.TotalCount);
        }
    }
}
