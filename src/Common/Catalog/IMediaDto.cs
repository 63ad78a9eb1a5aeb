/*
 * Contract for one media item: its URL, asset type and group name.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IMediaDto
    {
        string Url { get; set; }
        string AssetType { get; set; }
        string GroupName { get; set; }
    }
}
