/*
 * Runs a fixed list of import steps in order against one ImportContext. Each step gets its own
 * profiling sub-item named after the step and runs inside that sub-item's Monitor. The parent
 * profiling item then advances one step.
 */
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector
{
    using Prinerio.Storefront.Connector.Diagnostics;

    public class StepImportTask : IImportTask
    {
        private readonly IReadOnlyCollection<IImportStep> _importSteps;

        public StepImportTask(IEnumerable<IImportStep> importSteps)
        {
            // Copied to an array so the sequence is enumerated only once, and the steps stay fixed
            // for the task's lifetime.
            _importSteps = importSteps.ToArray();
        }

        public string TaskName { get; set; }

        public void Execute(ImportContext context, IRuntimeProfilingItem profilingItem)
        {
            foreach (var step in _importSteps)
            {
                var profilingItemForStep = profilingItem.CreateSubItem(step.StepName, 0);
                profilingItemForStep.Monitor(() =>
                {
                    step.Execute(context, profilingItemForStep);
                });

                profilingItem.Step();
            }
        }
    }
}
