/*
 * A staged price deletion, named by record id and price code; it is the input of the price
 * deletions task.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Common.Staging;

    using Newtonsoft.Json;

    public class PriceDeletionDto : IPriceDeletetionDto, IStageable
    {
        public string RecordId { get; set; }

        public string PriceCode { get; set; }

        /// <summary>
        /// Excluded from JSON, so it is neither written to nor read from the staged text.
        /// </summary>
        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
