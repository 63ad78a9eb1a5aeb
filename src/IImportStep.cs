/*
 * One named import step that runs against an ImportContext and a profiling item.
 */
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector {
    public interface IImportStep {
        string StepName { get; set; }
        void Execute(ImportContext context, IRuntimeProfilingItem profilingItem);
    }
}
