/*
 * Staged record listing a product's relations to other products by relation name and related
 * record id, with its staging document kept out of JSON.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;

    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Common.Staging;

    using Newtonsoft.Json;

    public class RelatedProductDto : IRelatedProductDto, IStageable
    {
        public string RecordId { get; set; }

        public ICollection<RelationDto> ProductRelations { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
