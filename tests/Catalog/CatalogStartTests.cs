/*
 * Runs a catalog import on a staged store and checks what the run leaves behind. The first test
 * compares the tasks the engine's catalog module factory creates with the report the run returns,
 * then sends that report through the profiling report logger and expects it in logs/profiling.log.
 * The second test swaps in a module-set repository that records each call, so the order of set
 * calls made during one run can be checked.
 */
using System.IO;
using System.Linq;
using EPiServer.Logging;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using Prinerio.Storefront.Connector.Tests.Support;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Catalog
{
    public class CatalogStartTests
    {
        [Fact]
        public void CatalogModuleRunsEachTaskAndItsReportGoesToTheProfilingReportLog()
        {
            var site = new CatalogSite();
            site.StageStore();
            // Single() on both levels requires exactly one module configuration with exactly one
            // channel.
            var channel = site.Get<System.Collections.Generic.IReadOnlyCollection<IModuleConfiguration>>().Single().Channels.Single();
            // The task names are taken from a separately created task list before the run, so they
            // show what the factory produces and not what the run reports.
            var taskNames = site.Get<IStorefrontEngine>().GetModuleFactory(ImportModules.Catalog, channel).CreateTasks().Select(x => x.TaskName).ToList();

            var report = site.Run();

            // More than five tasks are expected, so an empty or near-empty factory does not pass
            // the name check by default.
            Assert.True(taskNames.Count > 5);
            // Each name must appear after a tab and before a space, the form of a task-level line
            // in the rendered report tree.
            Assert.All(taskNames, name => Assert.Contains("\t" + name + " ", report));
            site.Get<IStorefrontLoggerFactory>().ProfilingReportLogger.Information(report);
            // The whole report must appear inside the log file's text; the log is read back from
            // the site's own directory.
            Assert.Contains(report, File.ReadAllText(Path.Combine(site.Directory, "logs", "profiling.log")));
        }

        [Fact]
        public void CatalogModuleReadsTheCurrentSetAndMarksItProcessedWhenItsTasksAreDone()
        {
            var moduleSets = new ModuleSets();
            var site = new CatalogSite { ModuleSets = moduleSets };
            site.StageStore();

            site.Run();

            // GetCurrentSet returns 3, so the processed call carries set 3. GetNextSet's 4 is
            // never written, because no "new" call is recorded.
            Assert.Equal(new[] { "current shop Catalog", "next shop", "processed shop 3 Catalog" }, moduleSets.Calls);
        }

        /// <summary>
        /// Records each set call as a plain string. Members the run is not expected to reach throw
        /// NotSupportedException instead of recording.
        /// </summary>
        private class ModuleSets : IModuleSetRepository
        {
            public System.Collections.Generic.List<string> Calls { get; } = new System.Collections.Generic.List<string>();
            public int GetCurrentSet(string group, string module) { Calls.Add($"current {group} {module}"); return 3; }
            public int GetNextSet(string group) { Calls.Add($"next {group}"); return 4; }
            public void MarkSetAsProcessed(string group, int set, string module) => Calls.Add($"processed {group} {set} {module}");
            public void WriteNewSet(string group, int set) => Calls.Add($"new {group} {set}");
            public int CreateSet(string group) => throw new System.NotSupportedException();
            public void MarkSetAsReadyForProcessing(int set) => throw new System.NotSupportedException();
            public bool TryGetCurrentSet(string group, string module, out int set) => throw new System.NotSupportedException();
        }
    }
}
