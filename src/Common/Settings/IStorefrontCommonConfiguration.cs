/*
 * Contract for the storefront configuration: three settings groups, which
 * StorefrontCommonConfigurationManager reads from it and caches.
 */
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Common.Settings;

public interface IStorefrontCommonConfiguration
{
    IDatabaseStagingSettings DatabaseStagingSettings { get; }
    IModuleSetRepositorySettings ModuleSetRepositorySettings { get; }
    IStagingApiSettings StagingApiSettings { get; }
}
