/*
 * The constructor resolves the section named storefront as TConfiguration once and throws if it
 * can't, so every getter may use Section without a null check. Each getter reads its group from
 * the section on its first call and keeps it in a field. A null group is not kept, so that group
 * is read again on the next call.
 */
using System;
using System.Configuration;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Common.Settings;

/// <summary>
/// Reads the storefront section of the configuration file.
/// </summary>
public class StorefrontCommonConfigurationManager<TConfiguration> : IStorefrontCommonConfigurationManager
    where TConfiguration : class, IStorefrontCommonConfiguration
{
    private const string SectionName = "storefront";
    private IDatabaseStagingSettings _databaseStagingSettings;
    private IModuleSetRepositorySettings _moduleSetRepositorySettings;
    private IStagingApiSettings _stagingApiSettings;

    public StorefrontCommonConfigurationManager(Configuration configuration)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException("configuration");
        }

        // GetSection gives null when no section is registered under the name, and the as cast
        // gives null when the section is of another type; both cases end in the
        // NotSupportedException below.
        Section = configuration.GetSection(SectionName) as TConfiguration;

        if (Section == null)
        {
            throw new NotSupportedException("Could not find a configuration section for storefront");
        }
    }

    public TConfiguration Section { get; }

    public IDatabaseStagingSettings GetDatabaseStagingSettings()
    {
        return _databaseStagingSettings ?? (_databaseStagingSettings = Section.DatabaseStagingSettings);
    }

    public IModuleSetRepositorySettings GetModuleSetRepositorySettings()
    {
        return _moduleSetRepositorySettings ?? (_moduleSetRepositorySettings = Section.ModuleSetRepositorySettings);
    }

    public IStagingApiSettings GetStagingApiSettings()
    {
        return _stagingApiSettings ?? (_stagingApiSettings = Section.StagingApiSettings);
    }
}
