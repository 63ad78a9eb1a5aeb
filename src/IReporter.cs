/*
 * Reports on transformed source and target items for an import; unlike the transformer and
 * patcher, it returns nothing.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector {
    public interface IReporter<TSource, TTarget> {
        void Report(
            ImportContext context,
            IEnumerable<TransformedItem<TSource, TTarget>> transformedItems,
            IRuntimeProfilingItem profilingItem);
    }
}
