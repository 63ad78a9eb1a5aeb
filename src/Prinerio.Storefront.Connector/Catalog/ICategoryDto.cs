using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
    public interface ICategoryDto
    {
        long RecordId { get; set; }
        long ParentCategory { get; set; }
        string Name { get; set; }
        ICollection<PropertyDto> Properties { get; set; }
    }
}
