/*
 * Describes one incoming category record, which links to its parent by the ParentCategory id.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
    public interface ICategoryDto
    {
        string RecordId { get; set; }
        string ParentCategory { get; set; }
        string Name { get; set; }
        ICollection<PropertyDto> Properties { get; set; }
    }
}
