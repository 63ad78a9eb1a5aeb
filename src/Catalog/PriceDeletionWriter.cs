/*
 * Deletes the prices picked by the transformer and passes the deleted items on. Items are grouped
 * into chunks of the configured paging size, and each chunk's price value ids go to the price
 * service in a single delete call. Because Write is an iterator, no price is deleted until the
 * caller enumerates the result.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Mediachase.Commerce.Pricing;
using System;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class PriceDeletionWriter<TPriceDeletionDto> : IWriter<TPriceDeletionDto, PriceToDelete>
        where TPriceDeletionDto : IPriceDeletetionDto
    {
        private readonly IPriceDetailService _priceDetailService;
        private readonly IPipelineSettings _pipelineSettings;

        public PriceDeletionWriter(IPriceDetailService priceDetailService, IPipelineSettings pipelineSettings)
        {
            _priceDetailService = priceDetailService ?? throw new ArgumentNullException(nameof(priceDetailService));
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
        }

        public IEnumerable<TransformedItem<TPriceDeletionDto, PriceToDelete>> Write(ImportContext context, IEnumerable<TransformedItem<TPriceDeletionDto, PriceToDelete>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            foreach (var writtenItem in transformedItems
                .ToChunks(_pipelineSettings.PagingSize)
                .SelectMany(items => WriteChunk(items, profilingItem)))
            {
                yield return writtenItem;
            }
        }

        public IEnumerable<TransformedItem<TPriceDeletionDto, PriceToDelete>> WriteChunk(IReadOnlyCollection<TransformedItem<TPriceDeletionDto, PriceToDelete>> transformedItemsChunk, IRuntimeProfilingItem profilingItem)
        {
            // The whole chunk is deleted within one profiled step before any of its items are
            // handed back.
            profilingItem.MonitorStep(() =>
            {
                _priceDetailService.Delete(
                    transformedItemsChunk.Select(item => item.Target.Price.PriceValueId));
            });

            // The same items are returned unchanged so downstream steps see what was deleted.
            return transformedItemsChunk;
        }
    }
}
