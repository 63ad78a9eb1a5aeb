/*
 * A staged media deletion, holding the parent record id and the media URL; it is the input of the
 * three media deletion tasks.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Common.Staging;

    using Newtonsoft.Json;

    public class MediaDeletionDto : IMediaDeletionDto, IStageable
    {
        public string ParentRecordId { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// Excluded from JSON, so it is neither written to nor read from the staged text.
        /// </summary>
        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
