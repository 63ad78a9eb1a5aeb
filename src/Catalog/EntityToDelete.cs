/*
 * Holds what one deletion record removes: zero or more products and at most one variation, which
 * the writer deletes in that order. A product-only deletion carries a null variation.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class EntityToDelete<TProduct, TVariation> where TProduct : ProductContent where TVariation : VariationContent
    {
        private readonly IEnumerable<TProduct> _products;
        private readonly TVariation _variation;

        public EntityToDelete(IEnumerable<TProduct> products, TVariation variation)
        {
            _products = products;
            _variation = variation;
        }

        public IEnumerable<TProduct> Products => _products;
        public TVariation Variation => _variation;
    }
}
