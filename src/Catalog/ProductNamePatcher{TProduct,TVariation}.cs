/*
 * Copies each source product name onto both the product and the variation content that are being
 * prepared for saving.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductNamePatcher<TProduct, TVariation> : IPatcher<ProductDto, ProductToSave<TProduct, TVariation>> where TProduct : ProductContent where TVariation : VariationContent
    {
        public IEnumerable<TransformedItem<ProductDto, ProductToSave<TProduct, TVariation>>> Patch(ImportContext context, IEnumerable<TransformedItem<ProductDto, ProductToSave<TProduct, TVariation>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            // Because this method is an iterator using yield, the null check runs only when
            // enumeration starts, not when Patch is called.
            if (transformedItems == null)
            {
                throw new ArgumentNullException("transformedItems");
            }

            foreach (var item in transformedItems)
            {
                var localItem = item;

                yield return profilingItem.MonitorStep(() =>
                {
                    // Both content items get exactly the same name, and the value is assigned as
                    // it comes, without trimming or checking.
                    var productName = localItem.Source.ProductName;
                    var productContent = localItem.Target.Product;
                    var variationContent = item.Target.Variation;
                    productContent.Name = productName;
                    variationContent.Name = productName;

                    return localItem;
                });
            }
        }
    }
}
