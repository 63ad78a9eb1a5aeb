/*
 * Wires services into two StructureMap containers. The global registration runs only when
 * StorefrontRunner.UseNetFramework is true. It adds configuration, logging, reporting, migration
 * and licensing, mostly as singletons. Many settings objects are resolved through lambdas that
 * call the singleton configuration manager whenever they are requested. The module registration
 * runs with a RegistrationContext that carries a channel configuration. It binds staging,
 * downloaders, media storage, channel data, code resolvers and formatters. Channel-specific
 * downloader settings are picked by store id, with a fallback to a global entry.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using StructureMap;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.ChangeTrackings;
using Prinerio.Storefront.Connector.Common.Settings;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Licensing;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using Prinerio.Storefront.Connector.Common.Migration;
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector
{
    public class ProjectDependencyRegistration : IProjectDependencyRegistration
    {
        /// <summary>
        /// If the flag is false, nothing is registered here at all, including the configuration
        /// manager that other lambdas resolve.
        /// </summary>
        public virtual void RegisterDependenciesInGlobalContainer(ConfigurationExpression configuration)
        {
            if (StorefrontRunner.UseNetFramework == false)
            {
                // Only register these dependencies for .NET Framework
                return;
            }

            RegisterConfiguration(configuration);
            RegisterLogging(configuration);
            RegisterReporting(configuration);
            RegisterMigration(configuration);
            RegisterLicensing(configuration);
        }

        private void RegisterLicensing(ConfigurationExpression configuration)
        {
            // The license file is expected in the application's base directory under a fixed file
            // name.
            var licenseFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Prinerio-Storefront.license");
            // The provider is built once at registration time, and that one instance is used for
            // every resolution.
            configuration.For<ILicenseProvider>().Singleton().Use<LicenseFileProvider>(new LicenseFileProvider(licenseFilePath));
        }

        /// <summary>
        /// The engine and repository are singletons, while migrations are added as a list of
        /// IMigration instances rather than a single default.
        /// </summary>
        private void RegisterMigration(ConfigurationExpression configuration)
        {
            configuration.For<IMigrationEngine>().Singleton().Use<MigrationEngine>();
            configuration.For<IMigrationRepository>().Singleton().Use<MigrationRepository>();

            // Migrations (make sure to register them in correct order)
            configuration.For<IMigration>().Add<InitMigration>(); 
            configuration.For<IMigration>().Add<DatabaseMigration>();
        }

        /// <summary>
        /// Runs per registration context and, unlike the global method, has no framework check.
        /// Steps such as RegisterMediaStorage and RegisterChannelContextDependencies depend on the
        /// context's ChannelConfiguration.
        /// </summary>
        public virtual void RegisterDependenciesInModuleContainer(RegistrationContext context)
        {
            RegisterStagingDependencies(context);
            RegisterDownloaders(context);
            RegisterMediaStorage(context);
            RegisterChannelContextDependencies(context);
            RegisterCodeResolvers(context);
            RegisterFormatters(context);
        }

        private void RegisterConfiguration(ConfigurationExpression configuration)
        {
            // Every lambda below resolves this singleton, so all settings come from the same
            // manager instance.
            configuration.For<IStorefrontConfigurationManager>().Singleton().Use<StorefrontConfigurationManager<IStorefrontConfiguration>>();

            // These lambda registrations carry no Singleton call, so the manager method runs each
            // time the service is resolved.
            configuration.For<IReadOnlyCollection<IModuleConfiguration>>().Use(x => x.GetInstance<IStorefrontConfigurationManager>().GetModuleConfigurations());

            configuration.For<IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration>>()
                .Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetFileSystemMediaDownloaderConfigurations());

            configuration.For<IReadOnlyCollection<IHttpMediaDownloaderConfiguration>>()
                .Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetHttpMediaDownloaderConfigurations());

            configuration.For<IReadOnlyCollection<ILoggerConfiguration>>()
                .Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetLoggerConfigurations());

            configuration.For<IFileSystemStorageConfiguration>()
                .Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetFileSystemStorageConfiguration());

            configuration.For<ICloudStorageConfiguration>()
                .Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetCloudStorageConfiguration());

            // Connection and cloud storage factories are singletons, so a single instance is
            // reused across resolutions.
            configuration.For<IConnectionFactory>()
                .Singleton()
                .Use<SqlConnectionFactory>();

            configuration.For<ICloudStorageFactory>()
                .Singleton()
                .Use<CloudStorageFactory>();

            configuration.For<IPipelineSettings>()
                .Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetPipelineSettings());

            configuration.For<IDatabaseStagingSettings>()
                .Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetDatabaseStagingSettings());

            configuration.For<IStagingApiSettings>()
                .Use(context => context.GetInstance<IStorefrontConfigurationManager>().GetStagingApiSettings());
        }

        private void RegisterLogging(ConfigurationExpression configuration)
        {
            configuration.For<IStorefrontLoggerFactory>().Singleton().Use<StorefrontLoggerFactory>();
        }

        private void RegisterReporting(ConfigurationExpression configuration)
        {
            configuration.For<IReportRenderer>().Use<ReportRenderer>();
            configuration.For<IStatusRendererFactory>().Singleton().Use<StatusRendererFactory>();
        }

        private void RegisterStagingDependencies(RegistrationContext context)
        {
            // These staging services carry no lifecycle call, so each one uses the container's
            // default lifecycle.
            context.ConfigurationExpression.For<IStagingRepository>().Use<DatabaseStagingRepository>();
            context.ConfigurationExpression.For<ISerializer>().Use<JsonSerializer>();
            context.ConfigurationExpression.For<IModuleSetRepository>().Use<ModuleSetRepository>();
        }

        private void RegisterDownloaders(RegistrationContext context)
        {
            // Add registers both downloaders side by side, so consumers asking for all
            // IMediaDownloader instances receive each of them.
            context.ConfigurationExpression.For<IMediaDownloader>().Add<HttpMediaDownloader>();
            context.ConfigurationExpression.For<IMediaDownloader>().Add<FileSystemMediaDownloader>();
        }

        private void RegisterMediaStorage(RegistrationContext context)
        {
            // The lambda defers the storage choice until resolution, when GetMediaStorage
            // validates both storage configurations.
            context.ConfigurationExpression.For<IMediaStorage>()
                .Use(x => GetMediaStorage(x));
        }

        private void RegisterChannelContextDependencies(RegistrationContext context)
        {
            // Only the language names are passed on, in the order the channel configuration lists
            // them.
            var languages = context.ChannelConfiguration.Languages.Select(language => language.Name).ToArray();
            context.ConfigurationExpression.For<ILanguageInformation>().Use(new LanguageInformation(languages));

            // The channel configuration object itself is registered, so any resolution gets that
            // same object.
            context.ConfigurationExpression.For<IChannelConfiguration>().Use(context.ChannelConfiguration);

            // These lambdas capture this context's channel configuration, so each module container
            // picks the downloader settings for its own store.
            context.ConfigurationExpression.For<IFileSystemMediaDownloaderConfiguration>()
                .Use(x => GetFileSystemMediaDownloaderConfiguration(x.GetInstance<IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration>>(), context.ChannelConfiguration));

            context.ConfigurationExpression.For<IHttpMediaDownloaderConfiguration>()
                .Use(x => GetHttpMediaDownloaderConfiguration(x.GetInstance<IReadOnlyCollection<IHttpMediaDownloaderConfiguration>>(), context.ChannelConfiguration));

            context.ConfigurationExpression.For<IContentIdentifierHasher>().Use<ContentIdentifierHasher>();
        }

        private void RegisterCodeResolvers(RegistrationContext context)
        {
            context.ConfigurationExpression.For<IProductCodeResolver>().Use<ProductCodeResolver>();
            context.ConfigurationExpression.For<IVariationCodeResolver>().Use<VariationCodeResolver>();
            context.ConfigurationExpression.For<ICategoryCodeResolver>().Use<CategoryCodeResolver>();
            context.ConfigurationExpression.For<ICatalogCodeResolver>().Use<CatalogCodeResolver>();
            context.ConfigurationExpression.For<IProductKitCodeResolver>().Use<ProductKitCodeResolver>();
        }

        /// <summary>
        /// Protected and virtual so that a subclass can replace the name formatter registration.
        /// </summary>
        protected virtual void RegisterFormatters(RegistrationContext context)
        {
            context.ConfigurationExpression.For<IVariationNameFormatter>().Use<VariationNameFormatter>();
        }

        /// <summary>
        /// Exactly one storage kind must be configured. For example, a set TemporaryFilePath with
        /// no cloud values returns FileSystemStorage. An empty path with both ConnectionString and
        /// ContainerName returns CloudStorage. A path plus any cloud value throws. An empty path
        /// with only one cloud value throws.
        /// </summary>
        private IMediaStorage GetMediaStorage(IContext context)
        {
            var fileSystemStorageConfiguration = context.GetInstance<IFileSystemStorageConfiguration>();
            var cloudStorageConfiguration = context.GetInstance<ICloudStorageConfiguration>();

            // A null configuration object counts the same as an empty value because of the
            // null-conditional access.
            if (string.IsNullOrEmpty(fileSystemStorageConfiguration?.TemporaryFilePath))
            {
                // Both cloud values are required; if either one is missing and there is no file
                // path, the configuration is rejected.
                if (string.IsNullOrEmpty(cloudStorageConfiguration?.ConnectionString) || string.IsNullOrEmpty(cloudStorageConfiguration.ContainerName))
                {
                    throw new ConfigurationErrorsException("Missing storage configuration");
                }
            }

            // Even one non-empty cloud value conflicts with a file path.
            if (!string.IsNullOrEmpty(fileSystemStorageConfiguration?.TemporaryFilePath))
            {
                if (!string.IsNullOrEmpty(cloudStorageConfiguration?.ConnectionString) ||
                    !string.IsNullOrEmpty(cloudStorageConfiguration?.ContainerName))
                {
                    throw new ConfigurationErrorsException("Only one storage configuration can be used");
                }
            }

            // After the two checks, a non-empty path means the cloud values are all empty.
            if (!string.IsNullOrEmpty(fileSystemStorageConfiguration?.TemporaryFilePath))
            {
                return new FileSystemStorage(fileSystemStorageConfiguration);
            }

            // Reached only when the path is empty and both cloud values are present.
            return new CloudStorage(context.GetInstance<ICloudStorageFactory>(),
                context.GetInstance<IChannelConfiguration>(),
                context.GetInstance<ICloudStorageConfiguration>());
        }

        private IFileSystemMediaDownloaderConfiguration GetFileSystemMediaDownloaderConfiguration(
            IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration> fileSystemMediaDownloaderConfigurations,
            IChannelConfiguration channelConfiguration)
        {
            // If several entries share the store id, the first one wins; if nothing matches at
            // all, null is returned.
            var exactMatch = fileSystemMediaDownloaderConfigurations.FirstOrDefault(x => x.StoreId == channelConfiguration.StoreId);

            // Channel based config not found, look for global config
            return exactMatch ?? fileSystemMediaDownloaderConfigurations.FirstOrDefault(x => x.StoreId == null);
        }

        private IHttpMediaDownloaderConfiguration GetHttpMediaDownloaderConfiguration(
            IReadOnlyCollection<IHttpMediaDownloaderConfiguration> httpMediaDownloaderConfigurations,
            IChannelConfiguration channelConfiguration)
        {
            // Uses the same rule as the file-system lookup: an exact store id match first, then an
            // entry whose StoreId is null.
            var exactMatch = httpMediaDownloaderConfigurations.FirstOrDefault(x => x.StoreId == channelConfiguration.StoreId);

            // Channel based config not found, look for global config
            return exactMatch ?? httpMediaDownloaderConfigurations.FirstOrDefault(x => x.StoreId == null);
        }
    }
}
