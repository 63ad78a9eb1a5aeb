// Stand-in for Mediachase (EPiServer) Commerce: price detail values and IPriceDetailService over the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using CustomerPricingType = Mediachase.Commerce.Pricing.CustomerPricing.CustomerPricing;

namespace Mediachase.Commerce.Pricing.CustomerPricing
{
    public enum PriceType
    {
        AllCustomers = 0,
        Customer = 1,
        PriceGroup = 2,
    }

    public sealed class CustomerPricing : IEquatable<CustomerPricing>
    {
        public CustomerPricing(PriceType priceTypeId, string priceCode)
        {
            PriceTypeId = priceTypeId;
            PriceCode = priceCode ?? string.Empty;
        }

        public PriceType PriceTypeId { get; }

        public string PriceCode { get; }

        public bool Equals(CustomerPricing other) => !(other is null) && PriceTypeId == other.PriceTypeId && PriceCode == other.PriceCode;

        public override bool Equals(object obj) => Equals(obj as CustomerPricing);

        public override int GetHashCode() => (int)PriceTypeId ^ PriceCode.GetHashCode();
    }
}

namespace Mediachase.Commerce.Pricing
{
    public interface IPriceDetailValue
    {
        long PriceValueId { get; set; }

        CatalogKey CatalogKey { get; set; }

        MarketId MarketId { get; set; }

        CustomerPricingType CustomerPricing { get; set; }

        DateTime ValidFrom { get; set; }

        DateTime? ValidUntil { get; set; }

        decimal MinQuantity { get; set; }

        Money UnitPrice { get; set; }
    }

    public class PriceDetailValue : IPriceDetailValue
    {
        public PriceDetailValue()
        {
        }

        public PriceDetailValue(IPriceDetailValue value)
        {
            PriceValueId = value.PriceValueId;
            CatalogKey = value.CatalogKey;
            MarketId = value.MarketId;
            CustomerPricing = value.CustomerPricing;
            ValidFrom = value.ValidFrom;
            ValidUntil = value.ValidUntil;
            MinQuantity = value.MinQuantity;
            UnitPrice = value.UnitPrice;
        }

        public long PriceValueId { get; set; }

        public CatalogKey CatalogKey { get; set; }

        public MarketId MarketId { get; set; }

        public CustomerPricingType CustomerPricing { get; set; }

        public DateTime ValidFrom { get; set; }

        public DateTime? ValidUntil { get; set; }

        public decimal MinQuantity { get; set; }

        public Money UnitPrice { get; set; }
    }

    public interface IPriceDetailService
    {
        IList<IPriceDetailValue> List(ContentReference catalogContentReference);

        IList<IPriceDetailValue> Save(IEnumerable<IPriceDetailValue> priceValues);

        void Delete(IEnumerable<long> priceValueIds);
    }

    /// <summary>Prices kept per entry code; saving a value with a known PriceValueId replaces it, otherwise it gets a new id.</summary>
    public class PriceDetailService : IPriceDetailService
    {
        private readonly InMemoryStore _store;

        public PriceDetailService(InMemoryStore store)
        {
            _store = store ?? throw new ArgumentNullException(nameof(store));
        }

        public IList<IPriceDetailValue> List(ContentReference catalogContentReference)
        {
            lock (_store)
            {
                var code = InMemoryStore.CodeOf(_store.Find(catalogContentReference));
                return _store.Prices.Values
                    .Where(x => code != null && string.Equals(x.CatalogKey?.CatalogEntryCode, code, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(x => x.PriceValueId)
                    .Select(x => (IPriceDetailValue)new PriceDetailValue(x))
                    .ToList();
            }
        }

        public IList<IPriceDetailValue> Save(IEnumerable<IPriceDetailValue> priceValues)
        {
            lock (_store)
            {
                var saved = new List<IPriceDetailValue>();
                foreach (var value in priceValues.ToList())
                {
                    if (value.CatalogKey == null || value.MarketId == null || value.CustomerPricing == null || value.UnitPrice.Currency == null)
                    {
                        throw new ArgumentException("A price needs a catalog key, market, customer pricing and currency.", nameof(priceValues));
                    }
                    var stored = new PriceDetailValue(value);
                    if (!_store.Prices.ContainsKey(stored.PriceValueId))
                    {
                        stored.PriceValueId = _store.NextPriceId();
                    }
                    _store.Prices[stored.PriceValueId] = stored;
                    saved.Add(new PriceDetailValue(stored));
                }
                return saved;
            }
        }

        public void Delete(IEnumerable<long> priceValueIds)
        {
            lock (_store)
            {
                foreach (var id in priceValueIds.ToList())
                {
                    _store.Prices.Remove(id);
                }
            }
        }
    }
}
