/*
 * Uploads a media file to storage, and reads or deletes stored media by URL.
 */
using System.IO;

namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IMediaStorage
	{
		FileInformation UploadMedia(MediaFile mediaFile);
		Stream DownloadMedia(string url);
		void DeleteMedia(string url);
	}
}
