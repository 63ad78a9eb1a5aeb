/*
 * Holds the catalog price the transformer selected for deletion.
 */
using Mediachase.Commerce.Pricing;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class PriceToDelete
    {
        public IPriceDetailValue Price { get; set; }
    }
}
