// Stand-in for Mediachase (EPiServer) Commerce: money, currency, markets with a default market.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer;

namespace Mediachase.Commerce
{
    public sealed class Currency : IEquatable<Currency>
    {
        public Currency(string currencyCode)
        {
            CurrencyCode = (currencyCode ?? throw new ArgumentNullException(nameof(currencyCode))).ToUpperInvariant();
        }

        public string CurrencyCode { get; }

        public static implicit operator Currency(string currencyCode) => new Currency(currencyCode);

        public bool Equals(Currency other) => !(other is null) && CurrencyCode == other.CurrencyCode;

        public override bool Equals(object obj) => Equals(obj as Currency);

        public override int GetHashCode() => CurrencyCode.GetHashCode();

        public static bool operator ==(Currency x, Currency y) => x is null ? y is null : x.Equals(y);

        public static bool operator !=(Currency x, Currency y) => !(x == y);

        public override string ToString() => CurrencyCode;
    }

    public struct Money : IEquatable<Money>
    {
        public Money(decimal amount, Currency currency)
        {
            Amount = amount;
            Currency = currency;
        }

        public decimal Amount { get; }

        public Currency Currency { get; }

        public bool Equals(Money other) => Amount == other.Amount && Currency == other.Currency;

        public override bool Equals(object obj) => obj is Money other && Equals(other);

        public override int GetHashCode() => Amount.GetHashCode() ^ (Currency?.GetHashCode() ?? 0);

        public static bool operator ==(Money x, Money y) => x.Equals(y);

        public static bool operator !=(Money x, Money y) => !x.Equals(y);

        public override string ToString() => Amount.ToString("0.00", CultureInfo.InvariantCulture) + " " + Currency;
    }

    public sealed class MarketId : IEquatable<MarketId>
    {
        public static readonly MarketId Default = new MarketId("DEFAULT");

        public MarketId(string value)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public string Value { get; }

        public static implicit operator MarketId(string value) => new MarketId(value);

        public bool Equals(MarketId other) => !(other is null) && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as MarketId);

        public override int GetHashCode() => Value.ToUpperInvariant().GetHashCode();

        public static bool operator ==(MarketId x, MarketId y) => x is null ? y is null : x.Equals(y);

        public static bool operator !=(MarketId x, MarketId y) => !(x == y);

        public override string ToString() => Value;
    }

    public interface IMarket
    {
        MarketId MarketId { get; }

        string MarketName { get; }

        bool IsEnabled { get; }

        Currency DefaultCurrency { get; }

        CultureInfo DefaultLanguage { get; }
    }
}

namespace Mediachase.Commerce.Markets
{
    public class MarketImpl : IMarket
    {
        public MarketImpl(MarketId marketId)
        {
            MarketId = marketId;
        }

        public MarketId MarketId { get; }

        public string MarketName { get; set; }

        public bool IsEnabled { get; set; } = true;

        public Currency DefaultCurrency { get; set; }

        public CultureInfo DefaultLanguage { get; set; }
    }

    public interface IMarketService
    {
        IEnumerable<IMarket> GetAllMarkets();

        IMarket GetMarket(MarketId marketId);
    }

    /// <summary>The store's markets: the default market (USD) unless the host adds others with <see cref="CreateMarket"/>.</summary>
    public class MarketService : IMarketService
    {
        private readonly InMemoryStore _store;

        public MarketService(InMemoryStore store)
        {
            _store = store ?? throw new ArgumentNullException(nameof(store));
        }

        public IEnumerable<IMarket> GetAllMarkets()
        {
            lock (_store)
            {
                return _store.Markets.ToList();
            }
        }

        public IMarket GetMarket(MarketId marketId) => GetAllMarkets().FirstOrDefault(x => x.MarketId == marketId);

        public void CreateMarket(IMarket market)
        {
            lock (_store)
            {
                _store.Markets.RemoveAll(x => x.MarketId == market.MarketId);
                _store.Markets.Add(market);
            }
        }
    }
}
