/*
 * Keeps only products whose name has some non-whitespace text, dropping null, empty or blank
 * names; filtering is lazy and each check runs inside a profiling step.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductNameValidator<TProductDto> : IValidator<TProductDto> where TProductDto : IProductDto
    {
        public IEnumerable<TProductDto> Validate(ImportContext context, IEnumerable<TProductDto> items, IRuntimeProfilingItem profilingItem)
        {
            return items.Where(item => profilingItem.MonitorStep(() => !string.IsNullOrWhiteSpace(item.ProductName)));
        }
    }
}
