/*
 * Maps each category deletion record to the content link of the catalog node it names, looking the
 * node up in the import's language by the code resolved from the record id. Records whose node
 * cannot be found are dropped from the output, so the writer receives links only to content that
 * exists.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using EPiServer.Commerce.Catalog.ContentTypes;
    using EPiServer.Core;
    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Diagnostics;
    using System;
    using System.Collections.Generic;
    using Mediachase.Commerce.Catalog;

    public class CategoryNodeDeletionTransformer<TCategoryNodeDeletionDto, TCategory> : ITransformer<TCategoryNodeDeletionDto, ContentReference>
        where TCategoryNodeDeletionDto : ICategoryNodeDeletionDto
        where TCategory : NodeContent
    {
        private readonly ICategoryCodeResolver _categoryCodeResolver;
        private readonly IExistingCategoryLookup<TCategory> _existingContentLookup;

        public CategoryNodeDeletionTransformer(
            ICategoryCodeResolver categoryCodeResolver,
            IExistingCategoryLookup<TCategory> existingContentLookup)
        {
            _categoryCodeResolver = categoryCodeResolver ?? throw new ArgumentNullException(nameof(categoryCodeResolver));
            _existingContentLookup = existingContentLookup ?? throw new ArgumentNullException(nameof(existingContentLookup));
        }

        /// <summary>
        /// Because this is an iterator, the null check and every lookup run only when the result is
        /// enumerated, not when Transform is called.
        /// </summary>
        public IEnumerable<TransformedItem<TCategoryNodeDeletionDto, ContentReference>> Transform(ImportContext context, IEnumerable<TCategoryNodeDeletionDto> items, IRuntimeProfilingItem profilingItem)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            foreach (var item in items)
            {
                var result = profilingItem.MonitorStep(() =>
                {
                    var code = _categoryCodeResolver.ResolveCode(item.RecordId);
                    var existingCategory = _existingContentLookup.GetExistingOrNull(context.Language, code);

                    // A missing node, or one without a link, is not an error here; the null result
                    // is filtered out below, so the output can be shorter than the input.
                    if (existingCategory == null || existingCategory.ContentLink == null)
                    {
                        return null;
                    }

                    return TransformedItem.Create(item, existingCategory.ContentLink);
                });

                if (result != null)
                {
                    yield return result;
                }
            }
        }
    }
}
