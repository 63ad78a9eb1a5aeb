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
            site.Stage(StagingType.Store, "store1", "{\"RecordId\":\"store1\",\"Name\":\"Store one\"}");
            var channel = site.Get<System.Collections.Generic.IReadOnlyCollection<IModuleConfiguration>>().Single().Channels.Single();
            var taskNames = site.Get<IStorefrontEngine>().GetModuleFactory(ImportModules.Catalog, channel).CreateTasks().Select(x => x.TaskName).ToList();

            var report = site.Run();

            Assert.True(taskNames.Count > 5);
            Assert.All(taskNames, name => Assert.Contains("\t" + name + " ", report));
            site.Get<IStorefrontLoggerFactory>().ProfilingReportLogger.Information(report);
            Assert.Contains(report, File.ReadAllText(Path.Combine(site.Directory, "logs", "profiling.log")));
        }
    }
}
