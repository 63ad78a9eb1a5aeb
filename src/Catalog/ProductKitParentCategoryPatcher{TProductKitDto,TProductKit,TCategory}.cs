/*
 * Sets each product kit's parent category and category relations. The DTO's category IDs are
 * resolved to codes and then to existing categories in the import language. The primary category
 * becomes the kit's parent, and one relation is built per linked category. If the primary category
 * does not exist, the item passes through unchanged: its parent stays as it was and its relations
 * stay as they were, which for a new ProductKitToSave is an empty list. The work is deferred and
 * runs per item as a profiling step when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductKitParentCategoryPatcher<TProductKitDto, TProductKit, TCategory>
        : IPatcher<TProductKitDto, ProductKitToSave<TProductKit>>
        where TProductKitDto : IProductKitDto
        where TProductKit : BundleContent
        where TCategory : NodeContent
    {
        private readonly IExistingCategoryLookup<TCategory> _existingCategoryLookup;
        private readonly ICategoryCodeResolver _categoryCodeResolver;

        public ProductKitParentCategoryPatcher(
            IExistingCategoryLookup<TCategory> existingCategoryLookup,
            ICategoryCodeResolver categoryCodeResolver)
        {
            _existingCategoryLookup = existingCategoryLookup ?? throw new ArgumentNullException(nameof(existingCategoryLookup));
            _categoryCodeResolver = categoryCodeResolver ?? throw new ArgumentNullException(nameof(categoryCodeResolver));
        }

        public IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> Patch(ImportContext context, IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            return transformedItems.Select(item =>
                profilingItem.MonitorStep(() =>
                {
                    var productKit = item.Target.Bundle;
                    // The category ID goes through the category code resolver first, because
                    // lookups are by resolved code.
                    var primaryCategoryResolvedCode = _categoryCodeResolver.ResolveCode(item.Source.CategoryId);

                    var primaryCategory = _existingCategoryLookup.GetExistingOrNull(context.Language, primaryCategoryResolvedCode);
                    // Without an existing primary category, neither the parent nor the relations
                    // are set for this kit.
                    if (primaryCategory == null)
                    {
                        return item;
                    }

                    // A null list of extra categories is treated as empty, so the kit is then
                    // linked only to its primary category.
                    var categories = item.Source.Categories ?? new List<string>();

                    // Extra categories that do not exist in the import language are dropped
                    // without error. Duplicate IDs produce duplicate references.
                    var categoryReferences = categories.Select(x => _existingCategoryLookup.GetExistingOrNull(context.Language, _categoryCodeResolver.ResolveCode(x)))
                        .Where(x => x != null)
                        .Select(x => x.ContentLink)
                        .ToList();

                    // The primary category is added only if it is not already listed, and the
                    // comparison ignores the work ID. For example, Categories ["a","b"] with
                    // primary "c" gives [a, b, c], while ["c","a"] stays as it is.
                    if (!categoryReferences.Any(x => x.CompareToIgnoreWorkID(primaryCategory.ContentLink)))
                    {
                        categoryReferences.Add(primaryCategory.ContentLink);
                    }

                    // The kit is placed under the primary category whatever its current parent is.
                    productKit.ParentLink = primaryCategory.ContentLink;

                    // The relations use the kit's current ContentLink.
                    var relations = CreateRelations(categoryReferences, productKit.ContentLink, primaryCategory);
                    item.Target.CategoryRelations = relations;

                    return item;
                }));
        }

        /// <summary>
        /// Builds one relation per category reference. Only references equal to the primary
        /// category's link, ignoring the work ID, are marked primary. For example, for [a, b, c]
        /// with primary c, only the third relation has IsPrimary set.
        /// </summary>
        protected IReadOnlyCollection<NodeEntryRelation> CreateRelations(List<ContentReference> categories, ContentReference productKit, TCategory primaryCategory)
        {
            return categories
                .Select(category => new NodeEntryRelation
                {
                    Parent = category,
                    Child = productKit,
                    IsPrimary = category.CompareToIgnoreWorkID(primaryCategory.ContentLink)
                })
                .ToArray();
        }
    }
}
