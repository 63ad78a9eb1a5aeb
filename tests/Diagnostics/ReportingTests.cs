/*
 * Tests the text output of profiling trees. The report renderer writes one line per item, indented
 * by one tab per level below the root, with a step count in brackets when one was given and a
 * timing, or "[n/a]" for an item that was never timed. The status renderer passes the last item's
 * progress to a callback, limits how often it does so, and prefixes the names of ancestors below
 * the root. ImportTree builds Catalog > Products > (Read with 2 steps, Write) and times only
 * Products and Read.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Prinerio.Storefront.Connector.Diagnostics;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Diagnostics
{
    public class ReportingTests
    {
        private static ProfilingItem ImportTree(List<IProfilingItem> heartbeats)
        {
            // Heartbeats from the tree are collected into the caller's list. The report test never
            // reads them.
            var root = new ProfilingItem(heartbeats.Add, "Catalog");
            var task = root.CreateSubItem("Products");
            task.Monitor(() =>
            {
                // Read is created inside Products' monitored run with a count of 2. Each monitored
                // step sleeps 2 ms, so both Products and Read have a timing.
                var read = task.CreateSubItem("Read", 2);
                read.MonitorStep(() => Thread.Sleep(2));
                read.MonitorStep(() => Thread.Sleep(2));
                task.CreateSubItem("Write");
            });
            return root;
        }

        [Fact]
        public void ReportListsTheTreeIndentedWithStepsBelowTheTaskLevel()
        {
            var root = ImportTree(new List<IProfilingItem>());
            var writer = new StringWriter();

            ((IReportRenderer)new ReportRenderer()).RenderReport(root, writer);

            // RemoveEmptyEntries drops the empty piece after the final newline.
            var lines = writer.ToString().Split(new[] { writer.NewLine }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(4, lines.Length);
            Assert.Equal("Catalog [n/a]", lines[0]);
            Assert.Matches(@"^\tProducts \d", lines[1]);
            // "[2]" is the step count given when Read was created, followed by its timing.
            Assert.Matches(@"^\t\tRead \[2\] \d", lines[2]);
            Assert.Equal("\t\tWrite [n/a]", lines[3]);
        }

        [Fact]
        public void StatusLineFollowsTheLastItemAndIsThrottled()
        {
            var statuses = new List<string>();
            var root = new ProfilingItem(_ => { }, "Catalog");
            IStatusRenderer renderer = ((IStatusRendererFactory)new StatusRendererFactory()).Create(root, statuses.Add);
            var task = root.CreateSubItem("Products");
            var read = task.CreateSubItem("Read", 3);
            // One step out of three has been reached, which the status shows as "1/3".
            read.Step();

            renderer.RenderStatus(read);
            // The second call comes right after the first and is dropped, so only one status line
            // is written.
            renderer.RenderStatus(read);

            Assert.Single(statuses);
            // The path starts at Products, not at the root Catalog. A known count adds an eta and
            // an average.
            Assert.StartsWith("Products / Read 1/3 - eta: ", statuses[0]);
            Assert.Contains(" avg: ", statuses[0]);
        }

        [Fact]
        public void StatusLineOfAnItemWithoutAStepCountShowsTheStepReached()
        {
            var statuses = new List<string>();
            var root = new ProfilingItem(_ => { }, "Catalog");
            var read = root.CreateSubItem("Read");
            // No count was given, so the status cannot show a fraction. After two steps it shows
            // "step 2...".
            read.Step();
            read.Step();

            ((IStatusRendererFactory)new StatusRendererFactory()).Create(root, statuses.Add).RenderStatus(read);

            Assert.Equal(new[] { "Read step 2..." }, statuses);
        }
    }
}
