/*
 * Loads staged records of the price deletion staging type for one import context and deserializes
 * each into the caller's price deletion type. It follows the same fetch-then-project flow as the
 * media deletion readers: one profiled repository query, then one profiled step per record.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using System;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class PriceDeletionReader<TPriceDeletionDto> : IReader<TPriceDeletionDto>
        where TPriceDeletionDto : class, IPriceDeletetionDto, IStageable
    {
        private readonly IStagingRepository _stagingRepository;
        private readonly ISerializer _serializer;

        public PriceDeletionReader(IStagingRepository stagingRepository, ISerializer serializer)
        {
            _stagingRepository = stagingRepository ?? throw new ArgumentNullException(nameof(stagingRepository));
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        public ReadResult<TPriceDeletionDto> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem)
        {
            // The query is filtered by store, task name, group, current set and language from the
            // context.
            var readResult = profilingItem.Monitor(() =>
                _stagingRepository.GetAllOfType(
                    StagingType.PriceDeletion,
                    context.StoreId,
                    taskName,
                    context.Group,
                    context.CurrentSet,
                    context.Language
                )
            );

            // The total count from the repository is passed through unchanged, alongside the
            // projected items.
            return new ReadResult<TPriceDeletionDto>(
                readResult.Items.Select(stagingDocument =>
                    profilingItem.MonitorStep(() =>
                    {
                        var priceDeletion = _serializer.Deserialize<TPriceDeletionDto>(stagingDocument.Data);

                        // Keeps the source staging document on the deserialized object.
                        priceDeletion.Document = stagingDocument;

                        return priceDeletion;
                    })),
                readResult.TotalCount
            );
        }
    }
}
