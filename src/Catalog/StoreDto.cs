/*
 * Staged store record with id and name; the staging document it came from is held alongside but
 * excluded from JSON.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Common.Staging;

    using Newtonsoft.Json;

    public class StoreDto : IStoreDto, IStageable
    {
        public string RecordId { get; set; }

        public string Name { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
