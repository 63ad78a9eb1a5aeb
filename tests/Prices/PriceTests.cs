using System;
using System.Collections.Generic;
using System.Linq;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Pricing;
using Mediachase.Commerce.Pricing.CustomerPricing;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Tests.Support;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Prices
{
    /// <summary>
    /// Each test gets its own site with the store staged and product p1 holding one variation, v1.
    /// Prices are then read back by entry code.
    /// </summary>
    public class PriceTests
    {
        private readonly CatalogSite _site = new CatalogSite();

        public PriceTests()
        {
            _site.StageStore();
            _site.Stage(StagingType.Product, "p1", "{\"RecordId\":\"p1\",\"ProductName\":\"Shirt\",\"CatalogId\":\"store1\",\"DefaultProductProperties\":[],\"Relations\":[],"
                + "\"Variations\":[{\"DistinctProductVariantId\":\"v1\",\"ProductNumber\":\"n1\",\"DefaultProductVariationProperties\":[]}]}", language: "en");
        }

        [Fact]
        public void PricesTaskWritesTheStagedPricesOfTheVariation()
        {
            StagePrices("prices-v1", "v1", false, "{\"PriceType\":\"AllCustomers\",\"Price\":12.5}",
                "{\"PriceType\":\"PriceGroup\",\"PriceCode\":\"VIP\",\"Price\":10,\"Currency\":\"SEK\",\"ValidFrom\":\"2026-01-01\",\"ValidUntil\":\"2026-02-01\",\"MinQuantity\":2}");

            var report = _site.Run();

            // The run report names every task that ran, one per tab-indented line, so this shows
            // the prices task ran.
            Assert.Contains("\tPrices ", report);
            var prices = Prices("v1");
            // A price with no Currency comes out in USD. Prices come back in the order they were
            // staged and print with two decimals.
            Assert.Equal(new[] { "12.50 USD", "10.00 SEK" }, prices.Select(x => x.UnitPrice.ToString()));
            var vip = prices[1];
            Assert.Equal(new CustomerPricing(PriceType.PriceGroup, "VIP"), vip.CustomerPricing);
            Assert.Equal(new DateTime(2026, 1, 1), vip.ValidFrom);
            Assert.Equal(new DateTime(2026, 2, 1), vip.ValidUntil);
            Assert.Equal(2m, vip.MinQuantity);
            // No price names a market, so all of them land in the DEFAULT market.
            Assert.All(prices, x => Assert.Equal("DEFAULT", x.MarketId.Value));
        }

        [Fact]
        public void PriceDeletionsTaskDeletesTheNamedPrice()
        {
            StagePrices("prices-v1", "v1", false, "{\"PriceType\":\"AllCustomers\",\"Price\":12.5}", "{\"PriceType\":\"PriceGroup\",\"PriceCode\":\"VIP\",\"Price\":10}");
            _site.Run();
            // A deletion names the record and the PriceCode. Only the VIP price goes; the
            // AllCustomers price stays.
            _site.Stage(StagingType.PriceDeletion, "d1", "{\"RecordId\":\"v1\",\"PriceCode\":\"VIP\"}", language: "en");

            var report = _site.Run();

            Assert.Contains("\tPrice deletions ", report);
            Assert.Equal(new[] { "12.50 USD" }, Prices("v1").Select(x => x.UnitPrice.ToString()));
        }

        [Fact]
        public void ChangedPricesAreUpdatedInPlaceEachQuantityTierTypeAndCurrencyOnItsOwn()
        {
            StagePrices("prices-v1", "v1", false, "{\"PriceType\":\"AllCustomers\",\"Price\":12.5,\"MinQuantity\":1}", "{\"PriceType\":\"AllCustomers\",\"Price\":11,\"MinQuantity\":5}",
                "{\"PriceType\":\"AllCustomers\",\"Price\":100,\"MinQuantity\":1,\"Currency\":\"SEK\"}",
                "{\"PriceType\":\"PriceGroup\",\"PriceCode\":\"VIP\",\"Price\":10}", "{\"PriceType\":\"Customer\",\"PriceCode\":\"VIP\",\"Price\":8}");
            _site.Run();
            var ids = Prices("v1").Select(x => x.PriceValueId).ToList();
            // Only the MinQuantity 5 tier's ValidUntil and the VIP price (10 to 9) change. The
            // other three prices are staged unchanged.
            StagePrices("prices-v12", "v1", false, "{\"PriceType\":\"AllCustomers\",\"Price\":12.5,\"MinQuantity\":1}",
                "{\"PriceType\":\"AllCustomers\",\"Price\":11,\"MinQuantity\":5,\"ValidUntil\":\"2026-03-01\"}",
                "{\"PriceType\":\"AllCustomers\",\"Price\":100,\"MinQuantity\":1,\"Currency\":\"SEK\"}",
                "{\"PriceType\":\"PriceGroup\",\"PriceCode\":\"VIP\",\"Price\":9}", "{\"PriceType\":\"Customer\",\"PriceCode\":\"VIP\",\"Price\":8}");

            _site.Run();

            var prices = Prices("v1");
            // Equal ids in the same order mean changed prices are updated in place rather than
            // deleted and re-added.
            Assert.Equal(ids, prices.Select(x => x.PriceValueId));
            Assert.Equal(new[] { "12.50 USD", "11.00 USD", "100.00 SEK", "9.00 USD", "8.00 USD" }, prices.Select(x => x.UnitPrice.ToString()));
            // MinQuantity 1 and 5 are kept as separate rows, and so are the USD and SEK prices.
            // The PriceGroup and Customer prices that share code VIP stay separate too. A price
            // with no MinQuantity is stored as 0.
            Assert.Equal(new[] { 1m, 5m, 1m, 0m, 0m }, prices.Select(x => x.MinQuantity));
            Assert.Equal(new DateTime?[] { null, new DateTime(2026, 3, 1), null, null, null }, prices.Select(x => x.ValidUntil));
        }

        [Fact]
        public void FullSetDeletesThePricesItNoLongerHoldsPartialSetKeepsThem()
        {
            StagePrices("prices-v1", "v1", false, "{\"PriceType\":\"AllCustomers\",\"Price\":12.5}", "{\"PriceType\":\"PriceGroup\",\"PriceCode\":\"VIP\",\"Price\":10}");
            _site.Run();
            // IsPartial false is a full set, so the VIP price it no longer holds is deleted.
            StagePrices("prices-v12", "v1", false, "{\"PriceType\":\"AllCustomers\",\"Price\":12.5}");
            _site.Run();
            Assert.Equal(new[] { "12.50 USD" }, Prices("v1").Select(x => x.UnitPrice.ToString()));

            // IsPartial true adds GOLD and keeps the 12.50 price that this set leaves out.
            StagePrices("prices-v13", "v1", true, "{\"PriceType\":\"PriceGroup\",\"PriceCode\":\"GOLD\",\"Price\":11}");
            _site.Run();

            Assert.Equal(new[] { "12.50 USD", "11.00 USD" }, Prices("v1").Select(x => x.UnitPrice.ToString()));
        }

        [Fact]
        public void ARecordIdThatIsNoVariationPricesTheProductUnknownTypesAndEntriesAreSkipped()
        {
            // The Campaign price is skipped, and the set for the unknown record "missing" is
            // skipped without failing the run.
            StagePrices("prices-p1", "p1", false, "{\"PriceType\":\"AllCustomers\",\"Price\":20}", "{\"PriceType\":\"Campaign\",\"PriceCode\":\"X\",\"Price\":1}");
            StagePrices("prices-missing", "missing", false, "{\"PriceType\":\"AllCustomers\",\"Price\":5}");

            _site.Run();

            Assert.Equal(new[] { "20.00 USD" }, Prices("p1").Select(x => x.UnitPrice.ToString()));
            // The prices staged for p1 are stored on the product, never on its variation v1.
            Assert.Empty(Prices("v1"));
        }

        private void StagePrices(string key, string recordId, bool isPartial, params string[] prices)
        {
            // isPartial decides whether prices missing from this set are deleted (false) or kept
            // (true).
            var json = "{\"RecordId\":\"" + recordId + "\",\"IsPartial\":" + (isPartial ? "true" : "false") + ",\"Prices\":[" + string.Join(",", prices) + "]}";
            _site.Stage(StagingType.PriceSetDto, key, json, language: "en");
        }

        /// <summary>
        /// Entry codes are the record id plus "_store1".
        /// </summary>
        private IList<IPriceDetailValue> Prices(string recordId) =>
            _site.Get<IPriceDetailService>().List(_site.Get<ReferenceConverter>().GetContentLink(recordId + "_store1"));
    }
}
