/*
 * Runs one batch of import tasks for the context's current module set and tells the caller whether
 * to call it again. Each task runs in turn under its own profiling sub-item, nested inside a
 * sub-item for the module, group and set. After all tasks finish, the module set repository is
 * asked whether a current set still exists for the group and module. That answer becomes RunAgain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Migration;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector
{
    /// <summary>
    /// Returned by Execute; the caller reads RunAgain to decide whether to run the importer again.
    /// </summary>
    public class ImporterResult
    {
        public bool RunAgain { get; set; }
    }

    public class ProcessAllModuleSetsImporter : DefaultImporter
    {
        private readonly IModuleSetRepository _moduleSetRepository;

        public ProcessAllModuleSetsImporter(IModuleSetRepository moduleSetRepository)
            : base(moduleSetRepository)
        {
            _moduleSetRepository = moduleSetRepository ?? throw new ArgumentNullException(nameof(moduleSetRepository));
        }

        public override ImporterResult Execute(
            ImportContext context,
            IReadOnlyCollection<IImportTask> importTasks,
            IRuntimeProfilingItem profilingItem)
        {
            // Runs before the profiling label is built, because that label reads Module, Group and
            // CurrentSet from the context.
            PrepareContext(context);

            // The task count is passed when the sub-item is created, so progress can be tracked
            // per step.
            var moduleProfilingItem = profilingItem.CreateSubItem(
                $"Module [{context.Module}] - Group [{context.Group}] - Set [{context.CurrentSet}]",
                importTasks.Count);

            // Tasks run one after another in collection order, and all of them share the same
            // context.
            foreach (var importTask in importTasks)
            {
                moduleProfilingItem
                    .MonitorStep(
                        () =>
                        {
                            var taskProfilingItem = moduleProfilingItem.CreateSubItem(importTask.TaskName);
                            taskProfilingItem.Monitor(() =>
                            {
                                importTask.Execute(context, taskProfilingItem);
                            });
                        });
            }

            // Only the boolean is used: it is true when the repository still reports a current set
            // after the tasks have run.
            var runAgain = _moduleSetRepository.TryGetCurrentSet(context.Group, context.Module, out var moduleSet);
            return new ImporterResult { RunAgain = runAgain };
        }
    }
}
