/*
 * Checks items of T within an import and returns a sequence of the same type.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector {
    public interface IValidator<T> {
        IEnumerable<T> Validate(
            ImportContext context,
            IEnumerable<T> items,
            IRuntimeProfilingItem profilingItem);
    }
}
