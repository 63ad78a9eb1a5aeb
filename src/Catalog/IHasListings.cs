/*
 * Marks a record that carries its listings as one serialized string.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    public interface IHasListings
    {
        string SerializedListings { get; set; }
    }
}
