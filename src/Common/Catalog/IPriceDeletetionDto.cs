/*
 * Contract for a price deletion, named by record id and price code.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IPriceDeletetionDto
    {
        string RecordId { get; set; }
        string PriceCode { get; set; }
    }
}
