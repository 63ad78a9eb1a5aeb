/*
 * Builds a throwaway catalog site for tests. It writes a web.config into a fresh temp directory
 * from a template, opens it as a Configuration, and wires a StructureMap container that the global
 * service locator then uses. The initialization module swaps CatalogBootstrapper for
 * SiteBootstrapper, which registers this site's configuration, in-memory staging and module-set
 * repositories. Tests stage documents and then call Run, which executes the Catalog module for its
 * single channel and returns the rendered report. Parallel tests are turned off because the
 * service locator is process-wide.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Settings;
using Prinerio.Storefront.Connector.Staging;
using Mediachase.Commerce.Catalog;
using StructureMap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prinerio.Storefront.Connector.Tests.Support
{
    /// <summary>
    /// The site as the example starts it (EPiServer stand-in, ConnectorInitializationModule with the Catalog bootstrapper),
    /// with the in-memory staging repository and no module sets in place of the SQL-backed ones.
    /// </summary>
    public sealed class CatalogSite
    {
        public const string StoreId = "store1";

        /// <summary>
        /// configure gets the template text and returns the text to use. A null result keeps the
        /// original template.
        /// </summary>
        public CatalogSite(Func<string, string> configure = null)
        {
            // The GUID in "N" format is 32 hex digits with no hyphens, so each site gets its own
            // directory name.
            Directory = Path.Combine(Path.GetTempPath(), "storefront-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Path.Combine(Directory, "media"));
            var configPath = Path.Combine(Directory, "web.config");
            var template = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Support", "storefront.config"));
            template = configure?.Invoke(template) ?? template;
            // {dir} is replaced after configure runs, so text added by configure may also use the
            // placeholder.
            File.WriteAllText(configPath, template.Replace("{dir}", Directory));
            Configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);

            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Configured = true;
            // Store is assigned inside the configuration lambda, so it is already set once the
            // Container constructor returns.
            Container = new Container(c => Store = StandIn.Register(c));
            ServiceLocator.SetLocator(new StructureMapServiceLocator(Container));
            // This has to come before ConfigureContainer, because the parameterless
            // SiteBootstrapper constructor reads Current.
            Current = this;
            new SiteInitializationModule().ConfigureContainer(new ServiceConfigurationContext(Container));
        }

        /// <summary>
        /// Being thread-static, Current is seen only on the thread that built the site.
        /// </summary>
        [ThreadStatic] private static CatalogSite Current;

        public string Directory { get; }
        public Configuration Configuration { get; }
        public IContainer Container { get; }
        public InMemoryStore Store { get; private set; }
        public InMemoryStagingRepository Staging { get; } = new InMemoryStagingRepository();
        /// <summary>
        /// Replace this before the module container is registered, since Use there binds whatever
        /// instance the property holds at that moment.
        /// </summary>
        public IModuleSetRepository ModuleSets { get; set; } = new NullModuleSetRepository();

        public T Get<T>() => Container.GetInstance<T>();

        public void Stage(StagingType type, string key, string json, string language = null)
        {
            // The store id, "shop" and 1 are fixed for every document, so only the type, key, json
            // and language vary.
            Staging.Save(new StagingDocument(key, json, type, StoreId, "shop", 1, language));
        }

        /// <summary>Stages the channel's store: every other task imports into its catalog.</summary>
        public void StageStore() => Stage(StagingType.Store, "store", "{ 'RecordId': 'store1', 'Name': 'Store one' }");

        /// <summary>Saves the catalog of another store under the root, ahead of the channel's own; returns the catalog name of an entry.</summary>
        public Func<ContentReference, string> SaveOtherCatalog()
        {
            var repository = Get<IContentRepository>();
            // The catalog sits directly under the root, and AccessLevel.NoAccess keeps the save
            // from requiring any access rights.
            var catalog = repository.GetDefault<CatalogContent>(Get<ReferenceConverter>().GetRootLink());
            catalog.Name = "store0";
            repository.Save(catalog, SaveAction.Publish, AccessLevel.NoAccess);
            // This climbs only one level from the entry, so it gives the right catalog name only
            // for entries whose parent is the catalog itself.
            return entry => repository.Get<CatalogContent>(repository.Get<IContent>(entry).ParentLink).Name;
        }

        /// <summary>Runs the Catalog module for the channel as StorefrontJobBase does after the licence check; returns the report.</summary>
        public string Run()
        {
            var engine = Get<IStorefrontEngine>();
            // Single throws if the Catalog module or its channel is missing or appears more than
            // once.
            var module = Get<IReadOnlyCollection<IModuleConfiguration>>().Single(x => x.Name == ImportModules.Catalog);
            var channel = module.Channels.Single();
            using (var moduleFactory = engine.GetModuleFactory(ImportModules.Catalog, channel))
            {
                var tasks = moduleFactory.CreateTasks();
                var context = new ImportContext(moduleFactory.CreateLanguageInformation().DefaultLanguage, channel.StoreId, module.Group, ImportModules.Catalog);
                // The root item is sized by the number of tasks and gets a callback that does
                // nothing; the importer nests its work under it.
                var root = new ProfilingItem(_ => { }, ImportModules.Catalog, tasks.Count);
                root.Monitor(() => moduleFactory.CreateImporter().Execute(context, tasks, root));
                var writer = new StringWriter();
                Get<IReportRenderer>().RenderReport(root, writer);
                return writer.ToString();
            }
        }

        private class SiteInitializationModule : ConnectorInitializationModule
        {
            protected override IEnumerable<Type> GetTypes()
            {
                // This puts SiteBootstrapper first and keeps every other type from the Catalog
                // bootstrapper's assembly except CatalogBootstrapper itself.
                return new[] { typeof(SiteBootstrapper) }.Concat(typeof(CatalogBootstrapper).Assembly.GetTypes().Where(x => x != typeof(CatalogBootstrapper)));
            }
        }

        public class SiteBootstrapper : CatalogBootstrapper
        {
            private readonly CatalogSite _site;

            /// <summary>
            /// This constructor is for when the bootstrapper is created without arguments, and
            /// takes the site being built on this thread.
            /// </summary>
            public SiteBootstrapper() : this(Current) { }

            public SiteBootstrapper(CatalogSite site) => _site = site;

            protected override void RegisterExternalDependenciesInGlobalContainer(ConfigurationExpression configuration)
            {
                base.RegisterExternalDependenciesInGlobalContainer(configuration);
                // The site's mapped web.config is registered as the Configuration that the rest of
                // the connector reads.
                configuration.For<Configuration>().Use(_site.Configuration);
            }

            protected override void RegisterExternalDependenciesInModuleContainer(RegistrationContext context)
            {
                base.RegisterExternalDependenciesInModuleContainer(context);
                // The in-memory repositories replace the SQL-backed ones, so tests stage data and
                // read module sets without a database.
                context.ConfigurationExpression.For<IStagingRepository>().Use(_site.Staging);
                context.ConfigurationExpression.For<IModuleSetRepository>().Use(_site.ModuleSets);
            }
        }
    }
}
