/*
 * Configures a named HTTP media downloader with its store id.
 */
namespace Prinerio.Storefront.Connector.Settings
{
	public interface IHttpMediaDownloaderConfiguration
	{
		string Name { get; }
		string StoreId { get; }
	}
}
