using Prinerio.Storefront.Connector.Tests.Support;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Catalog
{
    public class CatalogStartTests
    {
        [Fact]
        public void CatalogModuleRunsItsTasksForTheChannel()
        {
            var site = new CatalogSite();

            var report = site.Run();

            Assert.StartsWith("Catalog ", report);
        }
    }
}
