/*
 * A staged product deletion with its record, language, catalog and tag, and the input of the
 * product deletions task.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Common.Staging;

    using Newtonsoft.Json;

    public class ProductDeletionDto : IProductDeletionDto, IStageable
    {
        public string RecordId { get; set; }

        public string LanguageId { get; set; }

        public string CatalogId { get; set; }

        public string Tag { get; set; }

        /// <summary>
        /// Excluded from JSON, so it is neither written to nor read from the staged text.
        /// </summary>
        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
