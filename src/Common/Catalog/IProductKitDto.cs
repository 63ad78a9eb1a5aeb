/*
 * Describes a product kit record. It holds its groups, default properties, categories and a map
 * whose string keys each point to a sequence of variation identifiers.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IProductKitDto
    {
        string RecordId { get; set; }
        string ProductKitName { get; set; }
        string CategoryId { get; set; }
        IEnumerable<IPropertyDto> DefaultProductKitProperties { get; }
        string Language { get; set; }
        IReadOnlyCollection<IProductKitGroup> ProductKitGroups { get; } 
        IDictionary<string, IEnumerable<string>> ProductKitToVariationMap { get; set; }
        string CatalogId { get; set; }
        ICollection<string> Categories { get; set; }
    }
}
