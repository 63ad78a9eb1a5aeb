/*
 * Passes on only the products whose ProductName has at least one non-whitespace character. Every
 * other product is dropped without a message, and each check is profiled as it is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductNameValidator : IValidator<ProductDto>
    {
        public IEnumerable<ProductDto> Validate(ImportContext context, IEnumerable<ProductDto> items, IRuntimeProfilingItem profilingItem)
        {
            return items.Where(item => profilingItem.MonitorStep(() => !string.IsNullOrWhiteSpace(item.ProductName)));
        }
    }
}
