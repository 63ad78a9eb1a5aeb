/*
 * Returns the content references of a product's variants by passing the injected relation
 * repository to the Commerce GetVariants extension. Both the constructor and GetVariations reject
 * null arguments with ArgumentNullException, so failures surface at the call instead of inside the
 * catalog API.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductVariationFinder : IProductVariationFinder
    {
        private readonly IRelationRepository _relationRepository;

        public ProductVariationFinder(IRelationRepository relationRepository)
        {
            if (relationRepository == null)
            {
                throw new ArgumentNullException(nameof(relationRepository));
            }

            _relationRepository = relationRepository;
        }

        public IEnumerable<ContentReference> GetVariations(ProductContent product)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }
            return product.GetVariants(_relationRepository);
        }
    }
}
