/*
 * Tells whether a URL can be handled, and tries to download it as a MediaFile.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IMediaDownloader
	{
		bool CanDownload(string url);
		MediaFile TryDownload(string url);
	}
}
