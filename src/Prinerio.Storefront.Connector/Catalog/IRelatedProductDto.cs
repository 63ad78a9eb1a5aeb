using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
    public interface IRelatedProductDto
    {
        long RecordId { get; set; }
        ICollection<RelationDto> ProductRelations { get; set; }
    }
}
