using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
    public interface IProductDto
    {
        long RecordId { get; set; }
        string ProductName { get; set; }
        ICollection<VariationDto> Variations { get; set; }
        long CategoryId { get; set; }
        ICollection<PropertyDto> DefaultProductProperties { get; set; }
        string Language { get; set; }
        ICollection<RelationDto> Relations { get; set; }
        long CatalogId { get; set; }
        ICollection<long> Categories { get; set; }
    }
}
