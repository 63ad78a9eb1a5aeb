/*
 * Writes a report for a profiling tree, starting from its root item, to a TextWriter.
 */
using System.IO;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public interface IReportRenderer
    {
        void RenderReport(IProfilingItem rootItem, TextWriter writer);
    }
}
