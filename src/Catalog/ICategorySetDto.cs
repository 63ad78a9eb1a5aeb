/*
 * Groups several category records into one set that is staged and processed together.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
    public interface ICategorySetDto
    {
        IReadOnlyCollection<ICategoryDto> Categories { get; set; }
    }
}
