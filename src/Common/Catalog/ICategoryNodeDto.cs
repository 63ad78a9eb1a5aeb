/*
 * Contract for one category node: record id, parent category, name, and a read-only sequence of
 * properties.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface ICategoryNodeDto
    {
        string RecordId { get; set; }
        string ParentCategory { get; set; }
        string Name { get; set; }
        IEnumerable<IPropertyDto> Properties { get; }
    }
}
