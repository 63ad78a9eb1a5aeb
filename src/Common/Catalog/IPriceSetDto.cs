/*
 * Contract for a price set: record id, partial flag, and a read-only sequence of entries.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IPriceSetDto
    {
        string RecordId { get; set; }
        bool IsPartial { get; set; }
        IEnumerable<IPriceEntryDto> Prices { get; }
    }
}
