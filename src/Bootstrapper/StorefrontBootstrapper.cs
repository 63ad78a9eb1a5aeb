using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Settings;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using StructureMap;
using StructureMap.Pipeline;
using ConfigurationManager = System.Web.Configuration.WebConfigurationManager;
using JsonSerializer = Prinerio.Storefront.Connector.Common.JsonSerializer;

namespace Prinerio.Storefront.Connector.Bootstrapper {
    /// <summary>
    /// Importing logic takes place in an Importer. The job of the Bootstrapper is to 
    /// setup the bare minimum to hold this information. When a bunch of files arrives in
    /// the staging folder, an Importing Engine is created. This Engine (facade) holds the registries
    /// and global configuration which is required to create the ModuleFactory. Module factories
    /// encapsulate these two tasks.
    /// </summary>
    public abstract class StorefrontBootstrapper : IStorefrontBootstrapper {
        private IContainer _container;
        
        /*
         * The moduleRegistration holds references to all the configs that need to be loaded to create a module.
         */
        private readonly ModuleRegistration _moduleRegistration = new ModuleRegistration();

        /*! <see cref="IStorefrontBootstrapper.Initialize" /> */
        void IStorefrontBootstrapper.Initialize(IContainer container) {
            // The container is kept first because GetEngine passes it on; calling GetEngine before
            // Initialize makes StorefrontEngine throw ArgumentNullException.
            _container = container ?? throw new ArgumentNullException(nameof(container));

            container.Configure(RegisterDependenciesInGlobalContainer);
            // Modules are registered only after the global container is configured.
            RegisterModules(_moduleRegistration);
        }

        /*! <see cref="IStorefrontBootstrapper.GetEngine" /> */
        IStorefrontEngine IStorefrontBootstrapper.GetEngine() {
            // Each call returns a new engine, but all of them share the same container and module
            // registration.
            return new StorefrontEngine(
                _container,
                _moduleRegistration,
                RegisterDependenciesInModuleContainer);
        }
        
        /// <summary>
        /// Register all modules
        /// </summary>
        protected abstract void RegisterModules(ModuleRegistration moduleRegistration);

        /// <summary>
        /// Allows optional external dependencies to be configured in the global container only.
        /// </summary>
        protected virtual void RegisterExternalDependenciesInGlobalContainer(ConfigurationExpression configuration) { }

        /// <summary>
        /// Register configurations that will be used by multiple channels.
        /// </summary>
        protected virtual void RegisterDependenciesInGlobalContainer(ConfigurationExpression configuration) {
            RegisterConfiguration(configuration);
            RegisterReporting(configuration);
            RegisterLogging(configuration);
            // External registrations come last, so in StructureMap their defaults replace those
            // registered above for the same type.
            RegisterExternalDependenciesInGlobalContainer(configuration);
        }

        /// <summary>
        /// Register the dependencies of a single module container, bound to a channel.
        /// </summary>
        protected virtual void RegisterDependenciesInModuleContainer(RegistrationContext context) {
            RegisterCatalogDependencies(context);
            RegisterCategoryDependencies(context);
            RegisterStagingDependencies(context);
            // Project registrations follow the catalog, category and staging defaults and can
            // replace them, but the converters, downloaders, media storage, channel settings, code
            // resolvers and formatters registered after them take precedence.
            RegisterExternalDependenciesInModuleContainer(context);
            RegisterConverters(context);
            RegisterDownloaders(context);
            RegisterMediaStorage(context);
            RegisterChannelContextDependencies(context);
            RegisterCodeResolvers(context);
            RegisterFormatters(context);
        }

        protected abstract void RegisterCategoryDependencies(RegistrationContext context);
        protected virtual void RegisterExternalDependenciesInModuleContainer(RegistrationContext context) { }
        protected virtual void RegisterConverters(RegistrationContext context) {
            // In StructureMap each Use also adds an instance, so all six converters resolve as a
            // collection, and the last, LongPropertyValueConverter, is the default.
            context.ConfigurationExpression.For<IPropertyValueConverter>().Use<BooleanPropertyValueConverter>();
            context.ConfigurationExpression.For<IPropertyValueConverter>().Use<DateTimePropertyValueConverter>();
            context.ConfigurationExpression.For<IPropertyValueConverter>().Use<DecimalPropertyValueConverter>();
            context.ConfigurationExpression.For<IPropertyValueConverter>().Use<IntegerPropertyValueConverter>();
            context.ConfigurationExpression.For<IPropertyValueConverter>().Use<TextPropertyValueConverter>();
            context.ConfigurationExpression.For<IPropertyValueConverter>().Use<LongPropertyValueConverter>();
        }
        protected virtual void RegisterDownloaders(RegistrationContext context) {
            // Add lists both downloaders without making either the default.
            context.ConfigurationExpression.For<IMediaDownloader>().Add<HttpMediaDownloader>();
            context.ConfigurationExpression.For<IMediaDownloader>().Add<FileSystemMediaDownloader>();
        }
        protected virtual void RegisterMediaStorage(RegistrationContext context) {
            // The storage is built on resolution, after checking that exactly one storage
            // configuration is present.
            context.ConfigurationExpression.For<IMediaStorage>().Use(x => GetMediaStorage(x));
        }
        protected virtual void RegisterCatalogDependencies(RegistrationContext context) {
            context.ConfigurationExpression.For(typeof(ICategoryLoader<EPiServer.Commerce.Catalog.ContentTypes.NodeContent>)).Use(typeof(CategoryLoader<EPiServer.Commerce.Catalog.ContentTypes.NodeContent>));
            context.ConfigurationExpression.For(typeof(IContentFolderLoader<EPiServer.Core.ContentFolder>)).Use(typeof(ContentFolderLoader<EPiServer.Core.ContentFolder>));
            context.ConfigurationExpression.For(typeof(IMediaHierarchyService)).Use(typeof(MediaHierarchyService));
            context.ConfigurationExpression.For(typeof(IExistingCategoryLookup<EPiServer.Commerce.Catalog.ContentTypes.NodeContent>)).Use(typeof(ExistingCategoryLookup<EPiServer.Commerce.Catalog.ContentTypes.NodeContent>));
            context.ConfigurationExpression.For<IProductVariationFinder>().Use<ProductVariationFinder>();
        }

        /// <summary>
        /// Register configurations that will be used by multiple channels.
        /// </summary>
        protected virtual void RegisterConfiguration(ConfigurationExpression configuration) {
            // web.config is opened once and the same Configuration is reused.
            configuration.For<Configuration>().Singleton().Use(() => ConfigurationManager.OpenWebConfiguration("/web.config"));

            configuration.For<IStorefrontConfigurationManager>().Singleton().Use<StorefrontConfigurationManager<IStorefrontConfiguration>>();
            // These are not singletons: each resolution asks the configuration manager again.
            configuration.For<IReadOnlyCollection<IModuleConfiguration>>().Use(x => x.GetInstance<IStorefrontConfigurationManager>().GetModuleConfigurations());
            configuration.For<IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration>>().Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetFileSystemMediaDownloaderConfigurations());
            configuration.For<IReadOnlyCollection<IHttpMediaDownloaderConfiguration>>().Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetHttpMediaDownloaderConfigurations());
            configuration.For<IReadOnlyCollection<ILoggerConfiguration>>().Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetLoggerConfigurations());
            configuration.For<IFileSystemStorageConfiguration>().Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetFileSystemStorageConfiguration());
            configuration.For<ICloudStorageConfiguration>().Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetCloudStorageConfiguration());
            configuration.For<IConnectionFactory>().Singleton().Use<SqlConnectionFactory>();
            configuration.For<ICloudStorageFactory>().Singleton().Use<CloudStorageFactory>();

            configuration.For<IPipelineSettings>().Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetPipelineSettings());
            configuration.For<IDatabaseStagingSettings>().Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetDatabaseStagingSettings());
            configuration.For<IModuleSetRepositorySettings>().Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetModuleSetRepositorySettings());
            configuration.For<IKeyValueStorage>().Use<KeyValueStorage>();
        }

        /// <summary>
        /// Supply an import report renderer to be able to persist output as to what happened during the importing process.
        /// </summary>
        protected virtual void RegisterReporting(ConfigurationExpression configuration) {
            configuration.For<IReportRenderer>().Use<ReportRenderer>();
            configuration.For<IStatusRendererFactory>().Singleton().Use<StatusRendererFactory>();
        }

        /// <summary>
        /// Supplies the default staging/receiving logic for all models. Individual tasks can override these via
        /// channel configuration by passing the assemblies that contain the needed model<>infrastructure classes. 
        /// </summary>
        protected virtual void RegisterStagingDependencies(RegistrationContext context) {
            // Registered per module container, so each module gets its own staging and module set
            // repository registrations.
            context.ConfigurationExpression.For<IStagingRepository>().Use<DatabaseStagingRepository>();
            context.ConfigurationExpression.For<ISerializer>().Use<JsonSerializer>();
            context.ConfigurationExpression.For<IModuleSetRepository>().Use<ModuleSetRepository>();
        }

        /// <summary>
        /// Supplies input/output settings belonging to a specific channel. 
        /// </summary>
        protected virtual void RegisterChannelContextDependencies(RegistrationContext context) {
            // The language names are read once, when the module container is built.
            var languages = context.ChannelConfiguration.Languages.Select(language => language.Name).ToArray();
            context.ConfigurationExpression.For<ILanguageInformation>().Use(new LanguageInformation(languages));
            context.ConfigurationExpression.For<IChannelConfiguration>().Use(context.ChannelConfiguration);
            context.ConfigurationExpression.For<IFileSystemMediaDownloaderConfiguration>().Use(
                x => GetFileSystemMediaDownloaderConfiguration(x.GetInstance<IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration>>(),
                context.ChannelConfiguration));
            context.ConfigurationExpression.For<IHttpMediaDownloaderConfiguration>().Use(
                x => GetHttpMediaDownloaderConfiguration(x.GetInstance<IReadOnlyCollection<IHttpMediaDownloaderConfiguration>>(),
                context.ChannelConfiguration));
        }

        /// <summary>
        ///  Certain softwares have other ways to refer to entries in their catalogs. Sometimes these
        ///  different references can have different casing, making direct comparison with our site
        ///  catalog impossible. These resolvers are used to alter references to values in the site
        ///  catalog without having to change the way this information is represented in our site catalog.
        /// </summary>
        protected virtual void RegisterCodeResolvers(RegistrationContext context) {
            context.ConfigurationExpression.For<IProductCodeResolver>().Use<ProductCodeResolver>();
            context.ConfigurationExpression.For<IVariationCodeResolver>().Use<VariationCodeResolver>();
            context.ConfigurationExpression.For<ICategoryCodeResolver>().Use<CategoryCodeResolver>();
            context.ConfigurationExpression.For<ICatalogCodeResolver>().Use<CatalogCodeResolver>();
            context.ConfigurationExpression.For<IProductKitCodeResolver>().Use<ProductKitCodeResolver>();
        }

        /// <summary>
        /// Supplies predefined ways to transform string values into more fitting display values. Only useable in the context
        /// of this project.
        /// </summary>
        protected virtual void RegisterFormatters(RegistrationContext context) {
            context.ConfigurationExpression.For<IVariationNameFormatter>().Use<VariationNameFormatter>();
        }

        /// <summary>
        /// Register the logger factory and log message builder.
        /// </summary>
        protected virtual void RegisterLogging(ConfigurationExpression configuration) {
            configuration.For<IStorefrontLoggerFactory>().Singleton().Use<StorefrontLoggerFactory>();
            configuration.For<ILogMessageBuilder>().Singleton().Use<LogMessageBuilder>();
        }

        /// <summary>
        /// Picks the file system downloader configuration of the channel's store, falling back to the one without a store.
        /// </summary>
        private IFileSystemMediaDownloaderConfiguration GetFileSystemMediaDownloaderConfiguration(
            IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration> fileSystemMediaDownloaderConfigurations,
            IChannelConfiguration channelConfiguration) {
            // The store's own entry wins; without one, the first entry with no store is used, and
            // null is returned when neither exists. When the channel's StoreId is null, the first
            // query already picks the storeless entry.
            return fileSystemMediaDownloaderConfigurations.FirstOrDefault(x => x.StoreId == channelConfiguration.StoreId)
                ?? fileSystemMediaDownloaderConfigurations.FirstOrDefault(x => x.StoreId == null);
        }

        /// <summary>
        /// Picks the http downloader configuration of the channel's store, falling back to the one without a store.
        /// </summary>
        private IHttpMediaDownloaderConfiguration GetHttpMediaDownloaderConfiguration(
            IReadOnlyCollection<IHttpMediaDownloaderConfiguration> httpMediaDownloaderConfigurations,
            IChannelConfiguration channelConfiguration) {
            // Same rule as the file system lookup.
            return httpMediaDownloaderConfigurations.FirstOrDefault(x => x.StoreId == channelConfiguration.StoreId)
                ?? httpMediaDownloaderConfigurations.FirstOrDefault(x => x.StoreId == null);
        }

        /// <summary>
        /// Exactly one of the file system and cloud storage configurations must be present.
        /// </summary>
        private IMediaStorage GetMediaStorage(IContext context) {
            var fileSystemStorageConfiguration = context.GetInstance<IFileSystemStorageConfiguration>();
            var cloudStorageConfiguration = context.GetInstance<ICloudStorageConfiguration>();

            // Both missing or both present throws ConfigurationErrorsException; otherwise the one
            // present decides between FileSystemStorage and CloudStorage.
            if (fileSystemStorageConfiguration == null && cloudStorageConfiguration == null)
                throw new ConfigurationErrorsException("Missing storage configuration");
            if (fileSystemStorageConfiguration != null && cloudStorageConfiguration != null)
                throw new ConfigurationErrorsException("Only one storage configuration can be used");

            if (fileSystemStorageConfiguration != null)
                return new FileSystemStorage(fileSystemStorageConfiguration);

            return new CloudStorage(
                context.GetInstance<ICloudStorageFactory>(),
                context.GetInstance<IChannelConfiguration>(),
                context.GetInstance<ICloudStorageConfiguration>());
        }
    }

    /// <summary>
    /// Engine is responsible for the setting up of a ModuleFactory. It takes the Module registrations, nests them in
    /// a nested container, sets up the global configuration and returns this configured ModuleFactory.
    /// </summary>
    public class StorefrontEngine : IStorefrontEngine {
        private readonly IContainer _container;
        private readonly ModuleRegistration _moduleRegistration;
        private readonly Action<RegistrationContext> _defaultRegistration;

        public StorefrontEngine(IContainer container, ModuleRegistration moduleRegistration, Action<RegistrationContext> defaultRegistration) {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _moduleRegistration = moduleRegistration ?? throw new ArgumentNullException(nameof(moduleRegistration));
            _defaultRegistration = defaultRegistration ?? throw new ArgumentNullException(nameof(defaultRegistration));
        }

        public IModuleFactory GetModuleFactory(string moduleName, IChannelConfiguration channelConfiguration) {
            if (moduleName == null) throw new ArgumentNullException(nameof(moduleName));
            if (channelConfiguration == null) throw new ArgumentNullException(nameof(channelConfiguration));

            var moduleRegistration = _moduleRegistration.GetModule(moduleName);

            var registrations = moduleRegistration.GetRegistrations();
            // Each call builds a fresh nested container, which the returned factory keeps.
            var nestedContainer = _container.GetNestedContainer();
            // Channel defaults are applied first and the module's own registrations after, so a
            // module can override any default.
            nestedContainer.Configure(
                configuration => {
                    _defaultRegistration.Invoke(new RegistrationContext(configuration, channelConfiguration));
                    foreach (var registration in registrations)
                        registration(configuration);
                });

            // The task registrations are copied to an array at this point.
            return new ModuleFactory(nestedContainer, moduleRegistration.GetTaskRegistrations().ToArray(), moduleName);
        }
    }
}
