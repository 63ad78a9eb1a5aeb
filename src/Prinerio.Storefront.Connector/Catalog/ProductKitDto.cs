namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;

    using Prinerio.Storefront.Connector.Staging;

    using Newtonsoft.Json;

    public class ProductKitDto : IProductKitDto, IStageable
    {
        public long RecordId { get; set; }

        public string ProductKitName { get; set; }

        public long CategoryId { get; set; }

        public ICollection<PropertyDto> DefaultProductKitProperties { get; set; }

        public string Language { get; set; }

        public IReadOnlyCollection<ProductKitGroup> ProductKitGroups { get; set; }

        public ICollection<RelationDto> Relations { get; set; }

        public IDictionary<long, IEnumerable<long>> ProductKitToVariationMap { get; set; }

        public long CatalogId { get; set; }

        public ICollection<long> Categories { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
