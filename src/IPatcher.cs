/*
 * Works on items already transformed from TSource to TTarget within an import, returning a
 * sequence in that same transformed form.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector {
    public interface IPatcher<TSource, TTarget> {
        IEnumerable<TransformedItem<TSource, TTarget>> Patch(
            ImportContext context,
            IEnumerable<TransformedItem<TSource, TTarget>> transformedItems,
            IRuntimeProfilingItem profilingItem);
    }
}
