/*
 * Assigns parent categories to each product and its variations before saving. Category identifiers
 * from the DTO are resolved to codes and then looked up as existing catalog nodes in the context
 * language. When the primary node exists, it becomes the ParentLink of the product and of every
 * variation. A relation set covering the found additional categories plus the primary one is built
 * for the product and for each variation. When the primary node is missing, the item passes
 * through untouched. Processing is lazy, and each item is timed as a step.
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
    public class ProductParentCategoryPatcher<TProductDto, TProduct, TVariation, TCategory> : IPatcher<TProductDto, ProductToSave<TProduct, TVariation>>
        where TProductDto: IProductDto
        where TProduct : ProductContent
        where TVariation : VariationContent
        where TCategory : NodeContent
    {
        private readonly IExistingCategoryLookup<TCategory> _existingCategoryLookup;
        private readonly ICategoryCodeResolver _categoryCodeResolver;

        public ProductParentCategoryPatcher(IExistingCategoryLookup<TCategory> existingCategoryLookup, ICategoryCodeResolver categoryCodeResolver)

        {
            _existingCategoryLookup = existingCategoryLookup ?? throw new ArgumentNullException(nameof(existingCategoryLookup));
            _categoryCodeResolver = categoryCodeResolver ?? throw new ArgumentNullException(nameof(categoryCodeResolver));
        }

        public IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> Patch(ImportContext context, IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }


            foreach (var item in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    var product = item.Target.Product;
                    var variations = item.Target.Variations;

                    // The primary category is taken from CategoryId, separately from the
                    // Categories list used below.
                    var categoryCode = _categoryCodeResolver.ResolveCode(item.Source.CategoryId);

                    var primaryCategory = _existingCategoryLookup.GetExistingOrNull(context.Language, categoryCode);
                    // A null Categories list is treated as empty. Identifiers whose resolved code
                    // has no existing node are dropped without error, so the list holds only found
                    // categories.
                    var additionalCategories = (item.Source.Categories ?? new List<string>()).Select(x => _existingCategoryLookup.GetExistingOrNull(context.Language, _categoryCodeResolver.ResolveCode(x))).Where(x => x != null).Select(x => x.ContentLink).ToList();

                    if (primaryCategory == null)
                    {
                        //primary category is not present yet, skipping assignment for now
                        return item;
                    }
                    // The comparison ignores the work ID, so another version of the primary node
                    // counts as already present. The primary category is added only when it is
                    // absent.
                    if (!additionalCategories.Any(x => x.CompareToIgnoreWorkID(primaryCategory.ContentLink)))
                        additionalCategories.Add(primaryCategory.ContentLink);

                    //set the primary parent category on the product
                    product.ParentLink = primaryCategory.ContentLink;
                    // With Categories [A, B] and a primary P outside that list, the list becomes
                    // [A, B, P]. That gives three relations, and only P has IsPrimary set.
                    var relations = CreateRelations(additionalCategories, product.ContentLink, primaryCategory);
                    item.Target.ProductCategoryRelations = relations;



                    //set the primary parent category on all variations
                    Dictionary<string, IReadOnlyCollection<NodeEntryRelation>> variationRelations = new Dictionary<string, IReadOnlyCollection<NodeEntryRelation>>();
                    foreach (var variation in variations)
                    {
                        variation.ParentLink = primaryCategory.ContentLink;
                        // Keyed by variation code: Dictionary.Add throws if two variations of one
                        // product share a code.
                        variationRelations.Add(variation.Code, CreateRelations(additionalCategories, variation.ContentLink, primaryCategory));
                    }
                    item.Target.VariationCategoryRelations = variationRelations;

                    return item;
                });
            }
        }

        /// <summary>
        /// Builds one node-entry relation per category, each with the entry as child. IsPrimary is
        /// true for every category that matches the primary's ContentLink when work IDs are
        /// ignored.
        /// </summary>
        protected IReadOnlyCollection<NodeEntryRelation> CreateRelations(List<ContentReference> categories, ContentReference entry, TCategory primaryCategory)
        {

            return categories
                .Select(category => new NodeEntryRelation()
                {
                    Parent = category,
                    Child = entry,
                     IsPrimary = category.CompareToIgnoreWorkID(primaryCategory.ContentLink)
                }).ToArray();

        }
    }
}
