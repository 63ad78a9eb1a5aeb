/*
 * One price inside a staged price set: its type, code, amount, currency, validity window and
 * minimum quantity.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System;

    using Prinerio.Storefront.Connector.Common.Catalog;

    /// <summary>
    /// Not IStageable and has no Document; it travels inside PriceSetDto.Prices.
    /// </summary>
    public class PriceEntryDto : IPriceEntryDto
    {
        public string PriceType { get; set; }

        public string PriceCode { get; set; }

        public decimal Price { get; set; }

        public string Currency { get; set; }

        public DateTime ValidFrom { get; set; }

        public DateTime? ValidUntil { get; set; }

        public double MinQuantity { get; set; }
    }
}
