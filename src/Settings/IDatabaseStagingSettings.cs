/*
 * Holds the staging database connection string, the read chunk size and an optional command
 * timeout.
 */
namespace Prinerio.Storefront.Connector.Settings
{
    public interface IDatabaseStagingSettings
    {
        string ConnectionString { get; }
        int ReadingChunkSize { get; }
        int? CommandTimeout { get; }
    }
}
