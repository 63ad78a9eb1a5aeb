/*
 * Holds the connection string and optional command timeout for the module set store.
 */
namespace Prinerio.Storefront.Connector.Settings
{
    public interface IModuleSetRepositorySettings
    {
        string ConnectionString { get; }
        int? CommandTimeout { get; }
    }
}
