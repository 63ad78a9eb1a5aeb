/*
 * Maps the storefront section of a System.Configuration file onto IStorefrontCommonConfiguration.
 * Each of the three child elements is declared by a protected property whose ConfigurationProperty
 * name is its XML element name. The public interface properties return those same element objects,
 * typed as their settings interfaces. The as casts give null when the stored element is not of the
 * expected type.
 */
using System.Configuration;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Common.Settings;

public class StorefrontCommonConfigurationSection : ConfigurationSection, IStorefrontCommonConfiguration
{
    /// <summary>
    /// These names are the XML element names under the storefront section; renaming one changes
    /// which element is read.
    /// </summary>
    private const string DatabaseStagingSettingsFieldName = "databaseStagingSettings";
    private const string ModuleSetRepositorySettingsFieldName = "moduleSetRepositorySettings";
    private const string StagingApiSettingsFieldName = "stagingApiSettings";

    [ConfigurationProperty(DatabaseStagingSettingsFieldName)]
    protected DatabaseStagingSettingsConfigurationElement DatabaseStagingSettingsConfigurationElement
    {
        get { return this[DatabaseStagingSettingsFieldName] as DatabaseStagingSettingsConfigurationElement; }
    }

    [ConfigurationProperty(ModuleSetRepositorySettingsFieldName)]
    protected ModuleSetRepositorySettingsConfigurationElement ModuleSetRepositorySettingsConfigurationElement
    {
        get { return this[ModuleSetRepositorySettingsFieldName] as ModuleSetRepositorySettingsConfigurationElement; }
    }

    [ConfigurationProperty(StagingApiSettingsFieldName)]
    protected StagingApiSettingsConfigurationElement StagingApiSettingsConfigurationElement
    {
        get { return this[StagingApiSettingsFieldName] as StagingApiSettingsConfigurationElement; }
    }

    public IDatabaseStagingSettings DatabaseStagingSettings => DatabaseStagingSettingsConfigurationElement;

    public IModuleSetRepositorySettings ModuleSetRepositorySettings => ModuleSetRepositorySettingsConfigurationElement;

    public IStagingApiSettings StagingApiSettings => StagingApiSettingsConfigurationElement;
}
