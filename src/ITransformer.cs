/*
 * Turns source items into TransformedItem pairs of source and target, the form that patchers and
 * reporters accept.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector {
    public interface ITransformer<TSource, TTarget> {
        IEnumerable<TransformedItem<TSource, TTarget>> Transform(
            ImportContext context,
            IEnumerable<TSource> items,
            IRuntimeProfilingItem profilingItem);
    }
}
