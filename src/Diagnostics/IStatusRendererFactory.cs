/*
 * Creates a status renderer for a profiling tree that reports status text through a callback.
 */
using System;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public interface IStatusRendererFactory
    {
        IStatusRenderer Create(IProfilingItem rootItem, Action<string> reportStatus);
    }
}
