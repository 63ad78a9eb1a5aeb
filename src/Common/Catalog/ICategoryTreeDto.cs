/*
 * Contract for a category tree, exposed as a read-only collection of nodes.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface ICategoryTreeDto
    {
        IReadOnlyCollection<ICategoryNodeDto> Categories { get; }
    }
}
