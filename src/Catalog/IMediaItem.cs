/*
 * Pairs a media item's source URL with its content identifier; both are settable.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IMediaItem
	{
		string SourceUrl { get; set; }
		string ContentIdentifier { get; set; }
	}
}
