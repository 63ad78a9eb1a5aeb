/*
 * Points each imported bundle at its parent category in the catalog. The source DTO's CategoryId
 * is treated as a category code and looked up through the existing-category lookup within the
 * current import context. When a match is found, the bundle's ParentLink is set to that category.
 * A blank code or a failed lookup leaves ParentLink as it already was, and a failed lookup also
 * adds a message to the item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;
using Prinerio.Storefront.Connector;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductKitParentCategoryPatcher<TProductKit, TCategory> : IPatcher<ProductKitDto, ProductKitToSave<TProductKit>> where TProductKit : BundleContent where TCategory : NodeContent
    {
        private readonly IExistingCategoryLookup<TCategory> _existingCategoryLookup;
        private readonly ICategoryCodeResolver _categoryCodeResolver;

        /// <summary>
        /// Both dependencies are required and are checked here, so Patch never has to test them.
        /// </summary>
        public ProductKitParentCategoryPatcher(IExistingCategoryLookup<TCategory> existingCategoryLookup, ICategoryCodeResolver categoryCodeResolver)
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

        public IEnumerable<TransformedItem<ProductKitDto, ProductKitToSave<TProductKit>>> Patch(ImportContext context, IEnumerable<TransformedItem<ProductKitDto, ProductKitToSave<TProductKit>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            // Lazy per-item projection: nothing is looked up until the result is enumerated, and
            // each item's work is timed as one profiling step.
            return transformedItems.Select(item => profilingItem.MonitorStep(() =>
            {
                var parentCategoryCode = item.Source.CategoryId;
                var bundle = item.Target.Bundle;

                // A kit with no category code keeps whatever ParentLink the transformer already
                // gave it, and no message is recorded.
                if (string.IsNullOrEmpty(parentCategoryCode))
                {
                    return item;
                }

                // The extension method is called in static form. It receives the import context
                // along with the code, so the lookup can draw on context state.
                var category = ExistingCategoryLookupExtensions.GetCategory(_existingCategoryLookup, context, parentCategoryCode);

                if (category != null)
                {
                    bundle.ParentLink = category.ContentLink;
                    return item;
                }

                // ParentLink is not touched on this path. The item still goes through, carrying a
                // PARENT_CATEGORY_NOT_FOUND message that names the missing code and the bundle's
                // content ID.
                item.Messages.Add("PARENT_CATEGORY_NOT_FOUND", string.Format("Could not find a category with code '{0}' to specify as the parent category of bundle '{1}'. Falling back to configured fallback category.", parentCategoryCode, bundle.ContentLink.ID));
                return item;
            }));
        }
    }
}
