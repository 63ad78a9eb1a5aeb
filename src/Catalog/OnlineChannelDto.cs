/*
 * Holds a channel's record ID and name, plus a staging document that JSON serialization skips.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Newtonsoft.Json;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class OnlineChannelDto : IOnlineChannelDto, IStageable
    {
        public long RecordId { get; set; }
        public string Name { get; set; }
        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
