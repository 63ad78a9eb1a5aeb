namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;

    using Prinerio.Storefront.Connector.Staging;

    using Newtonsoft.Json;

    public class ProductDto : IProductDto, IStageable, IHasListings
    {
        public long RecordId { get; set; }

        public string ProductName { get; set; }

        public ICollection<VariationDto> Variations { get; set; }

        public long CategoryId { get; set; }

        public ICollection<PropertyDto> DefaultProductProperties { get; set; }

        public string Language { get; set; }

        public ICollection<RelationDto> Relations { get; set; }

        public string SerializedListings { get; set; }

        public long CatalogId { get; set; }

        public ICollection<long> Categories { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
