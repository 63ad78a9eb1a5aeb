using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Prinerio.Storefront.Connector.Settings;
using Prinerio.Storefront.Connector.Tests.Support;
using StructureMap;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Runner
{
    /// <summary>
    /// Covers the checks StorefrontRunner makes before running a module, and the wiring done by
    /// AddStorefrontDependencies.
    /// </summary>
    public class StorefrontRunnerTests
    {
        [Fact]
        public void RunRefusesAContainerThatWasNotInitialized()
        {
            // The new container was never passed to Initialize, so Run throws
            // StorefrontNotInitializedException.
            Assert.Throws<StorefrontNotInitializedException>(() => StorefrontRunner.Run(new Container(), ImportModules.Catalog));
        }

        [Fact]
        public void RunRefusesAnUnknownModule()
        {
            var site = new CatalogSite();
            // After Initialize with the site's bootstrapper and container, IsInitialized reports
            // true for that same container.
            StorefrontRunner.Initialize(new CatalogSite.SiteBootstrapper(site), site.Container);

            Assert.True(StorefrontRunner.IsInitialized(site.Container));
            // The site configures only the Catalog module, so Order is refused and the message
            // names it.
            var exception = Assert.Throws<NotSupportedException>(() => StorefrontRunner.Run(site.Container, ImportModules.Order));
            Assert.Equal("No module configuration for Order", exception.Message);
        }

        [Fact]
        public void ServiceCollectionResolvesTheConfiguredModules()
        {
            // Numeric segments in colon-separated keys form arrays in
            // Microsoft.Extensions.Configuration, so languages 0 and 1 come back in the order en,
            // sv.
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["storefront:module:0:Name"] = "Catalog",
                ["storefront:module:0:Group"] = "shop",
                ["storefront:module:0:Channels:0:StoreId"] = "store1",
                ["storefront:module:0:Channels:0:Languages:0:Name"] = "en",
                ["storefront:module:0:Channels:0:Languages:1:Name"] = "sv",
                ["storefront:pipelineSettings:pagingSize"] = "50",
                ["storefront:databaseStagingSettings:commandTimeout"] = "60",
            }).Build();
            var services = new ServiceCollection();
            // The configuration is reachable only through the provider, so it is registered before
            // the storefront services are added and resolved.
            services.AddSingleton<IConfiguration>(configuration);

            services.AddStorefrontDependencies();

            var provider = services.BuildServiceProvider();
            var module = provider.GetRequiredService<IReadOnlyCollection<IModuleConfiguration>>().Single();
            var channel = module.Channels.Single();
            Assert.Equal(("Catalog", "shop", "store1"), (module.Name, module.Group, channel.StoreId));
            Assert.Equal(new[] { "en", "sv" }, channel.Languages.Select(x => x.Name));
            // The values are staged as the strings "50" and "60" and come back as integers.
            Assert.Equal(50, provider.GetRequiredService<IPipelineSettings>().PagingSize);
            Assert.Equal(60, provider.GetRequiredService<IDatabaseStagingSettings>().CommandTimeout);
        }
    }
}
