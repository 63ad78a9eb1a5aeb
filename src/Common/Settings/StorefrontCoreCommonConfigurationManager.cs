/*
 * Reads the same three storefront settings groups from Microsoft.Extensions.Configuration by
 * binding the keys under storefront: onto the plain settings classes. Each getter binds on its
 * first call and keeps the result. Get<T> returns null when the key has neither a value nor
 * children. A null result is not kept, so the binding is retried on the next call.
 */
using Microsoft.Extensions.Configuration;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Common.Settings;

/// <summary>
/// Reads the storefront settings from Microsoft.Extensions configuration.
/// </summary>
public class StorefrontCoreCommonConfigurationManager<TConfiguration> : IStorefrontCommonConfigurationManager
    where TConfiguration : class, IStorefrontCommonConfiguration
{
    private readonly IConfiguration _configuration;

    private IDatabaseStagingSettings _databaseStagingSettings;
    private IModuleSetRepositorySettings _moduleSetRepositorySettings;
    private IStagingApiSettings _stagingApiSettings;

    public StorefrontCoreCommonConfigurationManager(IConfiguration configuration)
    {
        // No null check here, so a null configuration shows up as a NullReferenceException on the
        // first getter call.
        _configuration = configuration;
    }

    public IDatabaseStagingSettings GetDatabaseStagingSettings()
    {
        return _databaseStagingSettings ?? (_databaseStagingSettings = _configuration.GetSection("storefront:databaseStagingSettings").Get<DatabaseStagingSettings>());
    }

    public IModuleSetRepositorySettings GetModuleSetRepositorySettings()
    {
        return _moduleSetRepositorySettings ?? (_moduleSetRepositorySettings = _configuration.GetSection("storefront:moduleSetRepositorySettings").Get<ModuleSetRepositorySettings>());
    }

    public IStagingApiSettings GetStagingApiSettings()
    {
        return _stagingApiSettings ?? (_stagingApiSettings = _configuration.GetSection("storefront:stagingApiSettings").Get<StagingApiSettings>());
    }
}
