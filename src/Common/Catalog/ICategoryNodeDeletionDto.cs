/*
 * Contract for a category node deletion, identified only by record id.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface ICategoryNodeDeletionDto
    {
        string RecordId { get; set; }
    }
}
