/*
 * Registers the storefront's configuration, logging, reporting, migration and licensing services
 * with Microsoft.Extensions.DependencyInjection. Each settings object is registered as a singleton
 * factory that asks the one configuration manager for it, so a section is read when it is first
 * resolved and reused after that. Most services are singletons; the report renderer is transient.
 */
using System;
using System.IO;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Migration;
using Prinerio.Storefront.Connector.Common.Settings;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Licensing;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace Prinerio.Storefront.Connector;

public static class StorefrontServiceCollectionRegistrations
{
    /// <summary>
    /// The order here does not affect resolution, since each factory runs only when its service is
    /// first requested.
    /// </summary>
    public static void AddStorefrontDependencies(this IServiceCollection serviceCollection)
    {
        RegisterConfiguration(serviceCollection);
        RegisterLogging(serviceCollection);
        RegisterReporting(serviceCollection);
        RegisterMigration(serviceCollection);
        RegisterLicensing(serviceCollection);
    }

    private static void RegisterLicensing(IServiceCollection serviceCollection)
    {
        var baseDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory);
        // The license is looked for next to the application's binaries under a fixed file name.
        var licenseFilePath = Path.Combine(baseDirectory, "Prinerio-Storefront.license");
        // The provider reads the file on each GetLicense call, not at registration time.
        serviceCollection.AddSingleton<ILicenseProvider>(new LicenseFileProvider(licenseFilePath));
    }

    private static void RegisterMigration(IServiceCollection serviceCollection)
    {
        serviceCollection.AddSingleton<IMigrationEngine, MigrationEngine>();
        serviceCollection.AddSingleton<IMigrationRepository, MigrationRepository>();
        // Both migrations stay registered: resolving IEnumerable<IMigration> yields InitMigration
        // and then DatabaseMigration, while a single IMigration resolves to the last one
        // registered.
        serviceCollection.AddSingleton<IMigration, InitMigration>();
        serviceCollection.AddSingleton<IMigration, DatabaseMigration>();
    }

    private static void RegisterConfiguration(IServiceCollection serviceCollection)
    {
        serviceCollection.AddSingleton<IStorefrontConfigurationManager, StorefrontCoreConfigurationManager<IStorefrontConfiguration>>();
        // The service type is the method's return type, IReadOnlyCollection<IModuleConfiguration>,
        // which is also the type StorefrontRunner looks up.
        serviceCollection.AddSingleton(x => x.GetRequiredService<IStorefrontConfigurationManager>().GetModuleConfigurations());
        serviceCollection.AddSingleton(x => x.GetRequiredService<IStorefrontConfigurationManager>().GetFileSystemMediaDownloaderConfigurations());
        serviceCollection.AddSingleton(x => x.GetRequiredService<IStorefrontConfigurationManager>().GetHttpMediaDownloaderConfigurations());
        serviceCollection.AddSingleton(x => x.GetRequiredService<IStorefrontConfigurationManager>().GetLoggerConfigurations());
        serviceCollection.AddSingleton(x => x.GetRequiredService<IStorefrontConfigurationManager>().GetFileSystemStorageConfiguration());
        serviceCollection.AddSingleton(x => x.GetRequiredService<IStorefrontConfigurationManager>().GetCloudStorageConfiguration());
        serviceCollection.AddSingleton<IConnectionFactory, SqlConnectionFactory>();
        serviceCollection.AddSingleton<ICloudStorageFactory, CloudStorageFactory>();

        serviceCollection.AddSingleton(x => x.GetRequiredService<IStorefrontConfigurationManager>().GetPipelineSettings());
        serviceCollection.AddSingleton(x => x.GetRequiredService<IStorefrontConfigurationManager>().GetDatabaseStagingSettings());
        serviceCollection.AddSingleton(x => x.GetRequiredService<IStorefrontConfigurationManager>().GetStagingApiSettings());
    }

    private static void RegisterLogging(IServiceCollection serviceCollection)
    {
        serviceCollection.AddSingleton<IStorefrontLoggerFactory, StorefrontLoggerFactory>();
    }

    private static void RegisterReporting(IServiceCollection serviceCollection)
    {
        // Transient, so each resolution creates a new renderer.
        serviceCollection.AddTransient<IReportRenderer, ReportRenderer>();
        serviceCollection.AddSingleton<IStatusRendererFactory, StatusRendererFactory>();
    }
}
