/*
 * Plain settings bound from storefront:moduleSetRepositorySettings by the Core manager.
 */
namespace Prinerio.Storefront.Connector.Settings;

public class ModuleSetRepositorySettings : IModuleSetRepositorySettings
{
    public string ConnectionString { get; set; }

    public int? CommandTimeout { get; set; }
}
