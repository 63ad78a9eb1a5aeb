/*
 * Describes one product record in a given language and catalog. It carries its variations, default
 * properties, a primary category id and further category ids.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IProductDto
    {
        string RecordId { get; set; }
        string ProductName { get; set; }
        ICollection<IVariationDto> Variations { get; }
        string CategoryId { get; set; }
        IEnumerable<IPropertyDto> DefaultProductProperties { get; }
        string Language { get; set; }
        string CatalogId { get; set; }
        ICollection<string> Categories { get; set; }
    }
}
