/*
 * Contract for one price: type, code, amount, currency, a start of validity and an optional end,
 * and a minimum quantity.
 */
using System;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IPriceEntryDto
    {
        string PriceType { get; set; }
        string PriceCode { get; set; }
        decimal Price { get; set; }
        string Currency { get; set; }
        DateTime ValidFrom { get; set; }
        DateTime? ValidUntil { get; set; }
        double MinQuantity { get; set; }
    }
}
