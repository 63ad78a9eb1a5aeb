/*
 * Turns incoming price sets into PricesToSave records, each listing which Commerce price details
 * to add, update or delete for one catalog entry. Transform stores the profiling item and a
 * snapshot of all markets in fields, then splits the input into chunks. For each chunk, every
 * candidate code is resolved to a content reference in one batched lookup, and each price set is
 * then compared with the entry's stored prices. Nothing runs until the returned sequence is
 * enumerated, and the fields read then are those set by the latest Transform call.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;
using EPiServer.Core;
using Mediachase.Commerce;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Markets;
using Mediachase.Commerce.Pricing;
using Mediachase.Commerce.Pricing.CustomerPricing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class PriceTransformer<TPriceSetDto> : ITransformer<TPriceSetDto, PricesToSave> where TPriceSetDto : IPriceSetDto
    {
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly ReferenceConverter _referenceConverter;
        private readonly IPipelineSettings _pipelineSettings;
        private readonly IVariationCodeResolver _variationCodeResolver;
        private readonly IPriceDetailService _priceService;
        private readonly IMarketService _marketService;
        /// <summary>
        /// This field and _markets are assigned by each Transform call and read while its result is
        /// being enumerated.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;
        private IReadOnlyCollection<IMarket> _markets;

        public PriceTransformer(IPipelineSettings pipelineSettings, IVariationCodeResolver variationCodeResolver, IProductCodeResolver productCodeResolver,
            ReferenceConverter referenceConverter, IPriceDetailService priceService, IMarketService marketService)
        {
            _productCodeResolver = productCodeResolver ?? throw new ArgumentNullException(nameof(productCodeResolver));
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            _variationCodeResolver = variationCodeResolver ?? throw new ArgumentNullException(nameof(variationCodeResolver));
            _priceService = priceService ?? throw new ArgumentNullException(nameof(priceService));
            _marketService = marketService ?? throw new ArgumentNullException(nameof(marketService));
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
        }

        /// <summary>
        /// Never assigned in this class, so it stays zero unless a subclass overrides it. A value
        /// of zero or less makes Transform use the pipeline's PagingSize.
        /// </summary>
        protected virtual int PagingSize { get; private set; }

        public IEnumerable<TransformedItem<TPriceSetDto, PricesToSave>> Transform(ImportContext context, IEnumerable<TPriceSetDto> items, IRuntimeProfilingItem profilingItem)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            _profilingItem = profilingItem;

            var chunkSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;
            // Markets are read once per Transform call, so GetMarket searches them in memory for
            // every price value instead of querying the market service each time.
            _markets = _marketService.GetAllMarkets().ToArray();

            // SelectMany keeps the result lazy: a chunk's content links are fetched only when
            // enumeration reaches that chunk.
            return items.ToChunks(chunkSize).SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TPriceSetDto, PricesToSave>> TransformChunk(IReadOnlyCollection<TPriceSetDto> prices)
        {
            // One batched lookup per chunk; each price set in the chunk then takes its reference
            // from this dictionary. Sets whose codes are not found become null and are dropped by
            // the filter below.
            var contentLinks = _profilingItem.Monitor(() => GetContentReferences(prices));

            return prices
                .Select(price => _profilingItem.MonitorStep(() => TransformPrice(price, contentLinks)))
                .Where(price => price != null);
        }

        private IDictionary<string, ContentReference> GetContentReferences(IReadOnlyCollection<TPriceSetDto> prices)
        {
            // Both a variation code and a product code are derived from the same RecordId, so the
            // record can match either kind of entry. Distinct avoids looking up the same string
            // twice.
            var variationCodes = prices.Select(price => _variationCodeResolver.ResolveCode(price.RecordId));
            var productCodes = prices.Select(price => _productCodeResolver.ResolveCode(price.RecordId));
            var codes = variationCodes.Concat(productCodes).Distinct();
            return _referenceConverter.GetContentLinks(codes);
        }

        /// <summary>
        /// Two prices describe the same rule when customer pricing, minimum quantity and currency
        /// agree. Market and validity dates are not part of this key, so they can change through an
        /// update.
        /// </summary>
        protected virtual bool IsPriceRuleMatching(IPriceDetailValue existingPrice, IPriceDetailValue newPrice)
        {
            return existingPrice.CustomerPricing.Equals(newPrice.CustomerPricing)
                && existingPrice.MinQuantity == newPrice.MinQuantity
                && existingPrice.UnitPrice.Currency == newPrice.UnitPrice.Currency;
        }

        /// <summary>
        /// A matched price counts as changed when unit price, minimum quantity, ValidFrom or
        /// ValidUntil differ. For example, 10 USD becoming 12 USD at quantity 1 is a change, so the
        /// new value goes to the update list.
        /// </summary>
        protected virtual bool IsPriceUnchanged(IPriceDetailValue existingPrice, IPriceDetailValue newPrice)
        {
            if (newPrice.UnitPrice != existingPrice.UnitPrice || newPrice.MinQuantity != existingPrice.MinQuantity
                || newPrice.ValidFrom != existingPrice.ValidFrom || newPrice.ValidUntil != existingPrice.ValidUntil)
            {
                return false;
            }
            return true;
        }

        private TransformedItem<TPriceSetDto, PricesToSave> TransformPrice(TPriceSetDto price, IDictionary<string, ContentReference> contentLinks)
        {
            ContentReference contentReference;
            string resolvedCode;
            if (!TryResolveContentReference(price, contentLinks, out contentReference, out resolvedCode))
            {
                return null;
            }

            var catalogKey = new CatalogKey(resolvedCode);
            // The service lists prices by content reference; the CatalogKey filter keeps only
            // those for the resolved code.
            var existingPrices = _priceService.List(contentReference)
                .Where(value => value.CatalogKey.Equals(catalogKey))
                .ToArray();
            var newPrices = CreatePriceDetailValues(price, catalogKey).ToArray();

            var pricesToDelete = GetPricesToDelete(price, existingPrices, newPrices);

            var pricesToUpdate = new List<IPriceDetailValue>();
            var pricesToAdd = new List<IPriceDetailValue>();

            foreach (var newPrice in newPrices)
            {
                // Only the first matching stored price is used. If the store holds duplicates for
                // one rule, the others are neither updated nor deleted by this pass.
                var existingPrice = existingPrices.FirstOrDefault(x => IsPriceRuleMatching(x, newPrice));

                if (existingPrice != null && IsPriceUnchanged(existingPrice, newPrice))
                {
                    // Dont add the price to toAdd or toUpdate as nothing has been changed
                    continue;
                }

                if (existingPrice != null)
                {
                    // The new value takes the stored PriceValueId, so it refers to the existing
                    // price row when it is saved.
                    newPrice.PriceValueId = existingPrice.PriceValueId;
                    pricesToUpdate.Add(newPrice);
                }
                else
                {
                    pricesToAdd.Add(newPrice);
                }
            }

            var result = new PricesToSave {
                CatalogKey = catalogKey,
                PricesToAdd = pricesToAdd,
                PricesToUpdate = pricesToUpdate,
                PricesToDelete = pricesToDelete
            };

            return new TransformedItem<TPriceSetDto, PricesToSave>(price, result);
        }

        private bool TryResolveContentReference(TPriceSetDto price, IDictionary<string, ContentReference> contentLinks, out ContentReference contentReference, out string resolvedCode)
        {
            var variationCode = _variationCodeResolver.ResolveCode(price.RecordId);
            var productCode = _productCodeResolver.ResolveCode(price.RecordId);
            resolvedCode = null;

            // The variation code is tried first. For example, if RecordId 42 resolves to a
            // variation code and a product code that both exist, the variation's reference and
            // code are used.
            if (contentLinks.TryGetValue(variationCode, out contentReference))
            {
                resolvedCode = variationCode;
                return true;
            }

            if (contentLinks.TryGetValue(productCode, out contentReference))
            {
                resolvedCode = productCode;
                return true;
            }

            // resolvedCode stays null here, and the caller drops the price set.
            return false;
        }

        protected virtual List<IPriceDetailValue> GetPricesToDelete(TPriceSetDto priceDto, IReadOnlyCollection<IPriceDetailValue> existingPrices, IReadOnlyCollection<IPriceDetailValue> newPrices)
        {
            // Only a full set (IsPartial false) deletes anything: each stored price whose rule has
            // no counterpart in the new set is removed. A partial set deletes nothing, so it can
            // add or change single rules without clearing the rest.
            if (priceDto.IsPartial == false)
            {
                var pricesToDelete = existingPrices.Where(existingPrice => newPrices.FirstOrDefault(newPrice => IsPriceRuleMatching(existingPrice, newPrice)) == null);
                return pricesToDelete.ToList();
            }
            return new List<IPriceDetailValue>();
        }

        protected virtual IEnumerable<IPriceDetailValue> CreatePriceDetailValues(TPriceSetDto price, CatalogKey catalogKey)
        {
            // ToArray runs the conversion at once. A missing default market therefore throws
            // before any comparison with stored prices.
            return price.Prices.Select(priceValue =>
            {
                PriceType pricetype;

                // The DTO's price type is matched to the Commerce PriceType by name, ignoring
                // case. A value with no matching name is left out of the result instead of failing
                // the whole set.
                if (!Enum.TryParse(priceValue.PriceType.ToString(), true, out pricetype))
                {
                    return null;
                }

                // GetMarket throws when no default market exists, which stops enumeration of the
                // whole transform.
                var market = GetMarket(priceValue, catalogKey);
                // A null or empty currency falls back to the market's default currency.
                var currency = string.IsNullOrEmpty(priceValue.Currency) ? market.DefaultCurrency : new Currency(priceValue.Currency);

                return new PriceDetailValue
                {
                    CatalogKey = catalogKey,
                    UnitPrice = new Money(priceValue.Price, currency),
                    MarketId = market.MarketId,
                    ValidFrom = priceValue.ValidFrom,
                    ValidUntil = priceValue.ValidUntil,
                    MinQuantity = (decimal)priceValue.MinQuantity,
                    CustomerPricing = new CustomerPricing(pricetype, priceValue.PriceCode)
                };
            }).Where(x => x != null).ToArray();
        }

        protected virtual IMarket GetMarket(IPriceEntryDto priceValue, CatalogKey catalogKey)
        {
            // For the momment we will not have support for MarketId's outside of Default in releation to catalogs
            var market = _markets.FirstOrDefault(x => x.MarketId == MarketId.Default);

            if (market == null)
            {
                throw new Exception("Could not find \"DefaultMarket\"");
            }

            return market;
        }
    }
}
