/*
 * Hands out the three storefront settings groups; both managers here cache each group after its
 * first non-null read.
 */
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Common.Settings;

public interface IStorefrontCommonConfigurationManager
{
    IDatabaseStagingSettings GetDatabaseStagingSettings();
    IModuleSetRepositorySettings GetModuleSetRepositorySettings();
    IStagingApiSettings GetStagingApiSettings();
}
