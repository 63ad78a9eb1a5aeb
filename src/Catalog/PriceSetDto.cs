/*
 * A staged price set, holding a record id, a partial flag and its price entries; it is the input
 * of the prices task.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;

    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Common.Staging;

    using Newtonsoft.Json;

    public class PriceSetDto : IPriceSetDto, IStageable
    {
        public string RecordId { get; set; }

        public bool IsPartial { get; set; }

        public ICollection<PriceEntryDto> Prices { get; set; }

        /// <summary>
        /// IEnumerable covariance lets the concrete collection serve the interface directly. The
        /// public property keeps the concrete element type, which Json.NET can construct when
        /// deserializing.
        /// </summary>
        IEnumerable<IPriceEntryDto> IPriceSetDto.Prices => Prices;

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
