/*
 * Contract for a media deletion: the parent record id and the media URL.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IMediaDeletionDto
    {
        string ParentRecordId { get; set; }
        string Url { get; set; }
    }
}
