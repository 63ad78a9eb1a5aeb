/*
 * Copies each product DTO's ProductName onto the DisplayName of the product being saved.
 * Variations are left unchanged. Items are patched lazily, one at a time, as the caller pulls
 * them, and each change is timed as a profiling step. Each item is mutated in place and returned
 * as the same instance.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductNamePatcher<TProductDto, TProduct, TVariation> : IPatcher<TProductDto, ProductToSave<TProduct, TVariation>> 
        where TProductDto: IProductDto 
        where TProduct: ProductContent 
        where TVariation : VariationContent
    {

        public IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> Patch(ImportContext context, IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {

            // Patch is an iterator, so this check runs on the first MoveNext, not when Patch is
            // called.
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            foreach (var item in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    item.Target.Product.DisplayName = item.Source.ProductName;
                    return item;
                });
            }


        }
    }
}
