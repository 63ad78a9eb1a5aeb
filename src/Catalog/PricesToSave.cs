/*
 * Holds the price changes for one catalog key, split into prices to add, update and delete.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;

    using Mediachase.Commerce.Catalog;
    using Mediachase.Commerce.Pricing;

    public class PricesToSave
    {
        public CatalogKey CatalogKey { get; set; }
        public ICollection<IPriceDetailValue> PricesToAdd { get; set; }
        public ICollection<IPriceDetailValue> PricesToUpdate { get; set; }
        public ICollection<IPriceDetailValue> PricesToDelete { get; set; }
    }
}
