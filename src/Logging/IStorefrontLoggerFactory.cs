/*
 * Supplies separate EPiServer loggers for profiling reports and for progress messages.
 */
using EPiServer.Logging;

namespace Prinerio.Storefront.Connector.Logging
{
    public interface IStorefrontLoggerFactory
    {
        ILogger ProfilingReportLogger { get; }
        ILogger ProgressLogger { get; }
    }
}
