/*
 * Runs one configured import module over each of its channels, once the container has been
 * initialized. Initialize registers the engine and the staging services, then marks the container
 * initialized. Run checks that mark and resolves the engine, the module settings, the logger
 * factory and the license provider. It validates the license, then for every channel repeats the
 * module's importer until the result stops asking for another run. Each channel yields one
 * profiling item, and the heartbeat callback gets null after each channel.
 */
namespace Prinerio.Storefront.Connector;

using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Features.StagingMigration.Services;
using Prinerio.Storefront.Connector.Licensing;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using log4net;
using StructureMap;

public class StorefrontRunner
{
    public static bool UseNetFramework { get; set; } = true;

    public static IReadOnlyCollection<IProfilingItem> Run(IContainer container, string moduleName, Action<IProfilingItem> heartbeat)
    {
        // The public overloads pass null site and environment providers to the license validator
        // factory.
        return Run(container, moduleName, heartbeat, null, null);
    }

    public static IReadOnlyCollection<IProfilingItem> Run(IContainer container, string moduleName)
    {
        // A no-op heartbeat lets later heartbeat calls run without a null check.
        return Run(container, moduleName, _ => { }, null, null);
    }

    internal static IReadOnlyCollection<IProfilingItem> Run(IContainer container, string moduleName, Action<IProfilingItem> heartbeat, ISiteProvider siteProvider, IPmcEnvironmentProvider pmcEnvironmentProvider)
    {
        if (!IsInitialized(container))
        {
            // Stops before anything is resolved when Initialize has not marked the container.
            throw new StorefrontNotInitializedException();
        }

        var engine = container.GetInstance<IStorefrontEngine>();
        // Throws NotSupportedException when no module name matches, before any license check or
        // import.
        var moduleConfiguration = GetConfigurationForModule(container.GetInstance<IReadOnlyCollection<IModuleConfiguration>>(), moduleName);
        var storefrontLoggerFactory = container.GetInstance<IStorefrontLoggerFactory>();
        var licenseProvider = container.GetInstance<ILicenseProvider>();

        return Run(moduleName, heartbeat, siteProvider, pmcEnvironmentProvider, engine, moduleConfiguration, storefrontLoggerFactory, licenseProvider);
    }

    private static IReadOnlyCollection<IProfilingItem> Run(string moduleName, Action<IProfilingItem> heartbeat, ISiteProvider siteProvider, IPmcEnvironmentProvider pmcEnvironmentProvider, IStorefrontEngine engine, IModuleConfiguration moduleConfiguration, IStorefrontLoggerFactory storefrontLoggerFactory, ILicenseProvider licenseProvider)
    {
        // Tags log4net output on this thread with the module name under the "job" property.
        ThreadContext.Properties["job"] = moduleName;

        // Runs before the channel loop, so validation comes ahead of any import work.
        Licensing.LicenseValidatorFactory.Create(licenseProvider, siteProvider, pmcEnvironmentProvider, storefrontLoggerFactory).Validate();

        var status = new List<IProfilingItem>();
        foreach (var configuration in moduleConfiguration.Channels)
        {
            var profilingItem = Execute(engine, configuration, moduleConfiguration.Group, moduleName, heartbeat);
            status.Add(profilingItem);

            // Sends null to the heartbeat after each channel, so the callback must accept null.
            heartbeat(null);
        }

        return status;
    }

    public static void Initialize(IStorefrontBootstrapper bootstrapper, IContainer container)
    {
        bootstrapper.Initialize(container);

        var engine = bootstrapper.GetEngine();
        // The engine instance is built once by the bootstrapper and shared as a singleton.
        container.Configure(c => c.For<IStorefrontEngine>().Singleton().Use(engine));
        container.Configure(c => c.For<IStagingMigrationService>().Singleton().Use<StagingMigrationService>());
        container.Configure(c => c.For<IStagingMigrationTool>().Singleton().Use<StagingMigrationTool>());

        // Registered last, so IsInitialized becomes true only after the engine and the staging
        // services are in place.
        container.Configure(c => c.For<IStorefrontInitializationStatus>().Singleton().Use(new StorefrontInitializationStatus(true)));
    }

    public static bool IsInitialized(IContainer container)
    {
        // TryGetInstance gives null rather than throwing when nothing is registered, which leads
        // to false.
        var storefrontInitializationStatus = container.TryGetInstance<IStorefrontInitializationStatus>();
        if (storefrontInitializationStatus != null && storefrontInitializationStatus.IsInitialized)
        {
            return true;
        }

        return false;
    }

    private static IProfilingItem Execute(IStorefrontEngine engine, IChannelConfiguration configuration, string group, string moduleName, Action<IProfilingItem> heartbeat)
    {
        // One root item per channel collects the profiling from every pass of the loop below.
        var root = new ProfilingItem(heartbeat, moduleName, 0);
        while (true)
        {
            // The using var disposes the factory at the end of each pass, so each rerun gets a
            // fresh importer, tasks and language information.
            using var moduleFactory = engine.GetModuleFactory(moduleName, configuration);
            var importer = moduleFactory.CreateImporter();
            var tasks = moduleFactory.CreateTasks();
            var languageInformation = moduleFactory.CreateLanguageInformation();
            var storeLanguageCode = languageInformation.DefaultLanguage;
            var context = new ImportContext(storeLanguageCode, configuration.StoreId, group, moduleName);
            var result = root.Monitor(() => importer.Execute(context, tasks, root));
            // Loops as long as the importer's result asks for another run, with no limit on the
            // number of passes.
            if (!result.RunAgain)
            {
                break;
            }
        }

        return root;
    }

    private static IModuleConfiguration GetConfigurationForModule(IReadOnlyCollection<IModuleConfiguration> configurations, string module)
    {
        // Case-insensitive, so "Products" matches a configured "products"; the first match wins.
        var moduleConfiguration = configurations.FirstOrDefault(m => m.Name.Equals(module, StringComparison.OrdinalIgnoreCase));
        if (moduleConfiguration == null)
        {
            throw new NotSupportedException($"No module configuration for {module}");
        }

        return moduleConfiguration;
    }
}
