/*
 * Describes one store by its record id and name.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IStoreDto
    {
        string RecordId { get; set; }
        string Name { get; set; }
    }
}
