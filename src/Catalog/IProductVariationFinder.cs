/*
 * Returns references to the variation content that belongs to a given product.
 */
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IProductVariationFinder
	{
		IEnumerable<ContentReference> GetVariations(ProductContent product);
	}
}
