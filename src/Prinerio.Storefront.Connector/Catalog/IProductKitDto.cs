using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
    public interface IProductKitDto
    {
        long RecordId { get; set; }
        string ProductKitName { get; set; }
        long CategoryId { get; set; }
        ICollection<PropertyDto> DefaultProductKitProperties { get; set; }
        string Language { get; set; }
        IReadOnlyCollection<ProductKitGroup> ProductKitGroups { get; set; } 
        ICollection<RelationDto> Relations { get; set; }
        IDictionary<long, IEnumerable<long>> ProductKitToVariationMap { get; set; }
        long CatalogId { get; set; }
        ICollection<long> Categories { get; set; }
    }
}
