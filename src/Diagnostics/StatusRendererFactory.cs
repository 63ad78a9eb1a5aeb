/*
 * Creates a StatusRenderer for a given root and callback; it is reachable only through the
 * explicitly implemented factory interface.
 */
using System;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public class StatusRendererFactory : IStatusRendererFactory
    {
        IStatusRenderer IStatusRendererFactory.Create(IProfilingItem rootItem, Action<string> reportStatus)
        {
            return new StatusRenderer(rootItem, reportStatus);
        }
    }
}
