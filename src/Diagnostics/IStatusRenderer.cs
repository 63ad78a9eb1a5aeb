/*
 * Renders the current status of one profiling item.
 */
namespace Prinerio.Storefront.Connector.Diagnostics
{
    public interface IStatusRenderer
    {
        void RenderStatus(IProfilingItem profilingItem);
    }
}
