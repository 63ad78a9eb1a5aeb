/*
 * Named group within a product kit, listing the record ids of its members.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;

    using Prinerio.Storefront.Connector.Common.Catalog;

    public class ProductKitGroup : IProductKitGroup
    {
        public ICollection<string> RecordIds { get; set; }

        public string GroupName { get; set; }
    }
}
