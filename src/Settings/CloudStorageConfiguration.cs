/*
 * Holds the connection string and container name for cloud storage.
 */
namespace Prinerio.Storefront.Connector.Settings;

public class CloudStorageConfiguration : ICloudStorageConfiguration
{
    public string ConnectionString { get; set; }

    public string ContainerName { get; set; }
}
