/*
 * Reads the input of one named task within an import into a ReadResult of T.
 */
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector {
    public interface IReader<T> {
        ReadResult<T> Read(ImportContext context, string taskName, IRuntimeProfilingItem profilingItem);
    }
}
