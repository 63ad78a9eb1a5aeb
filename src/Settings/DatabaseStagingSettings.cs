/*
 * Plain settings the Core manager binds from storefront:databaseStagingSettings; CommandTimeout
 * stays null when unset.
 */
namespace Prinerio.Storefront.Connector.Settings;

public class DatabaseStagingSettings : IDatabaseStagingSettings
{
    public string ConnectionString { get; set; }

    public int ReadingChunkSize { get; set; }

    public int? CommandTimeout { get; set; }
}
