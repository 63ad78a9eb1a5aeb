/*
 * Contract for a product kit group: a group name and the record ids it holds.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IProductKitGroup
    {
        ICollection<string> RecordIds { get; set; }
        string GroupName { get; set; }
    }
}
