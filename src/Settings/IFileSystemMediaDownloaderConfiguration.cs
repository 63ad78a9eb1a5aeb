/*
 * Configures a named file system media downloader with its media path and store id.
 */
namespace Prinerio.Storefront.Connector.Settings
{
	public interface IFileSystemMediaDownloaderConfiguration
	{
		string Name { get; }
		string MediaPath { get; }
		string StoreId { get; }
	}
}
