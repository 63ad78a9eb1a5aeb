/*
 * A staged category node deletion, named by record id, and the input of the category node
 * deletions task.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Common.Staging;

    using Newtonsoft.Json;

    public class CategoryNodeDeletionDto : ICategoryNodeDeletionDto, IStageable
    {
        public string RecordId { get; set; }

        /// <summary>
        /// Json.NET skips Document both ways, so it never comes from the staged JSON itself.
        /// </summary>
        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
