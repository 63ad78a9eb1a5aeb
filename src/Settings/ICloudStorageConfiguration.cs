/*
 * Gives the connection string and container name for cloud storage.
 */
namespace Prinerio.Storefront.Connector.Settings
{
	public interface ICloudStorageConfiguration
	{
		string ConnectionString { get; }
		string ContainerName { get; }
	}
}
