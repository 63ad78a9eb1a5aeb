/*
 * Applies the add, update and delete lists made by the price transformer through the price detail
 * service, one transformed item at a time. Write is an iterator, so items are written only as the
 * caller enumerates the result. The null check on transformedItems also runs only then.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Mediachase.Commerce.Pricing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class PriceWriter<TPriceSetDto> : IWriter<TPriceSetDto, PricesToSave> where TPriceSetDto : class, IPriceSetDto
    {
        private readonly IPriceDetailService _priceService;

        public PriceWriter(IPriceDetailService priceService)
        {
            _priceService = priceService ?? throw new ArgumentNullException(nameof(priceService));
        }

        protected virtual int PagingSize { get; private set; }

        public IEnumerable<TransformedItem<TPriceSetDto, PricesToSave>> Write(ImportContext context, IEnumerable<TransformedItem<TPriceSetDto, PricesToSave>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            foreach (var prices in transformedItems)
            {
                profilingItem.MonitorStep(() => WritePrice(prices));
                yield return prices;
            }
        }

        private void WritePrice(TransformedItem<TPriceSetDto, PricesToSave> prices)
        {
            // For each item, deletes run before the save. An empty list skips its service call.
            var priceToUpsert = prices.Target.PricesToAdd.Concat(prices.Target.PricesToUpdate).ToList();
            if (prices.Target.PricesToDelete.Any())
            {
                DeletePrices(prices.Target.PricesToDelete);
            }
            if (priceToUpsert.Any())
            {
                SavePrices(priceToUpsert);
            }
        }

        protected virtual void DeletePrices(ICollection<IPriceDetailValue> prices)
        {
            // Deletion is by PriceValueId, which these prices carry from the stored rows the
            // transformer read.
            _priceService.Delete(prices.Select(x => x.PriceValueId));
        }

        protected virtual void SavePrices(ICollection<IPriceDetailValue> prices)
        {
            // Adds and updates go through one Save call. Updated values already carry the
            // PriceValueId of the row they replace.
            _priceService.Save(prices);
        }
    }
}
