/*
 * Lists the relations from one product record to other products.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Catalog;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IRelatedProductDto
    {
        string RecordId { get; set; }
        ICollection<RelationDto> ProductRelations { get; set; }
    }
}
