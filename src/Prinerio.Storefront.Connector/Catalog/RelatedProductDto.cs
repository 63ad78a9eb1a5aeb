namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;

    using Prinerio.Storefront.Connector.Staging;

    using Newtonsoft.Json;

    public class RelatedProductDto : IRelatedProductDto, IStageable
    {
        public long RecordId { get; set; }

        public ICollection<RelationDto> ProductRelations { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
