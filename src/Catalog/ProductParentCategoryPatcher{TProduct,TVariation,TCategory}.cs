/*
 * Assigns imported products to existing parent categories during a catalog import, one item at a
 * time as the caller enumerates the result. For each transformed item, the DTO's parent category
 * code is resolved using the import context's map and the import source's system id. The matching
 * category is then looked up, and its content link is written onto the product being saved. The
 * two injected collaborators are the only state and serve every item.
 */
using System;
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.ServiceL.Commerce.Cis.Dto;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductParentCategoryPatcher<TProduct, TVariation, TCategory> : IPatcher<ProductDto, ProductToSave<TProduct, TVariation>>
        where TProduct : ProductContent 
        where TVariation : VariationContent 
        where TCategory : NodeContent
    {
        private readonly IExistingCategoryLookup<TCategory> _existingCategoryLookup;
        private readonly ICategoryCodeResolver _categoryCodeResolver;

        public ProductParentCategoryPatcher(
            IExistingCategoryLookup<TCategory> existingCategoryLookup,
            ICategoryCodeResolver categoryCodeResolver)
        {
            if (existingCategoryLookup == null)
            {
                throw new ArgumentNullException("existingCategoryLookup");
            }

            if (categoryCodeResolver == null)
            {
                throw new ArgumentNullException("categoryCodeResolver");
            }

            _existingCategoryLookup = existingCategoryLookup;
            _categoryCodeResolver = categoryCodeResolver;
        }

        public IEnumerable<TransformedItem<ProductDto, ProductToSave<TProduct, TVariation>>> Patch(ImportContext context, IEnumerable<TransformedItem<ProductDto, ProductToSave<TProduct, TVariation>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            // Because Patch is an iterator, this check runs only when the result is first
            // enumerated, not when Patch is called.
            if (transformedItems == null)
            {
                throw new ArgumentNullException("transformedItems");
            }

            foreach (var item in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    string parentCategoryCode = _categoryCodeResolver.Resolve(item.Dto.ParentCategoryCode, context.ImportMap, context.ImportSource.SystemId);

                    TCategory content = _existingCategoryLookup.GetExistingCategory(parentCategoryCode);

                    // A ParentLink that is already set is kept, and a code with no matching
                    // category leaves the product without a parent instead of failing.
                    if (item.Save.Product.ParentLink == null && content != null)
                    {
                        item.Save.Product.ParentLink = content.ContentLink;
                    }

                    // The same item is passed on, with its product changed in place.
                    return item;
                });
            }
        }
    }
}
