/*
 * Runs the given collection of import tasks against one ImportContext and reports the outcome as
 * an ImporterResult.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector {

    public interface IImporter {
        ImporterResult Execute(
            ImportContext context,
            IReadOnlyCollection<IImportTask> importTasks,
            IRuntimeProfilingItem profilingItem);
    }
}
