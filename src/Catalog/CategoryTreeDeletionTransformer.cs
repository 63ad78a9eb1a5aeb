/*
 * Finds the categories to delete for each imported category tree. Every category in the channel's
 * catalog whose code is not among the tree's resolved codes is collected, and the content
 * references are passed to CategoryTreeDeletionWriter. Example: with StoreId "7" and source
 * records shoes and hats, an existing category "bags_7" is collected, while "shoes_7" and "hats_7"
 * are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryTreeDeletionTransformer<TCategoryTreeDto, TCategory> : ITransformer<TCategoryTreeDto, IReadOnlyCollection<ContentReference>>
        where TCategoryTreeDto : ICategoryTreeDto
        where TCategory : NodeContent
    {
        private readonly ICategoryLoader<TCategory> _categoryLoader;
        private readonly ICategoryCodeResolver _categoryCodeResolver;
        private readonly LanguageSelectorFactory _languageSelectorFactory;

        public CategoryTreeDeletionTransformer(
            ICategoryLoader<TCategory> categoryLoader,
            ICategoryCodeResolver categoryCodeResolver,
            LanguageSelectorFactory languageSelectorFactory)
        {
            if (categoryLoader == null)
            {
                throw new ArgumentNullException(nameof(categoryLoader));
            }

            if (categoryCodeResolver == null)
            {
                throw new ArgumentNullException(nameof(categoryCodeResolver));
            }

            if (languageSelectorFactory == null)
            {
                throw new ArgumentNullException(nameof(languageSelectorFactory));
            }

            _categoryLoader = categoryLoader;
            _categoryCodeResolver = categoryCodeResolver;
            _languageSelectorFactory = languageSelectorFactory;
        }

        public IEnumerable<TransformedItem<TCategoryTreeDto, IReadOnlyCollection<ContentReference>>> Transform(ImportContext context, IEnumerable<TCategoryTreeDto> items, IRuntimeProfilingItem profilingItem)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            foreach (var set in items)
            {
                var categories = set.Categories;

                // Codes go through the same resolver that names categories, so the store suffix is
                // added before comparing, and case is ignored.
                var codesToKeep = profilingItem.Monitor(() => categories.Select(category => _categoryCodeResolver.ResolveCode(category.RecordId)).ToHashSet(StringComparer.OrdinalIgnoreCase));

                // An empty tree ends the whole enumeration, not just this set. Nothing is
                // collected for it or any later set, so an empty feed never deletes the whole
                // tree.
                if (!codesToKeep.Any())
                {
                    break;
                }

                yield return profilingItem.MonitorStep(() =>
                {
                    // Categories are loaded in the import's language, not the default language.
                    var languageSelector = _languageSelectorFactory.Create(context.Language);

                    // ChildrenFirst order is kept by the Where and Select, so the writer deletes
                    // children before their parents.
                    var categoriesToDelete = _categoryLoader.LoadAll(languageSelector, SortOrder.ChildrenFirst)
                        .Where(c => !codesToKeep.Contains(c.Code))
                        .Select(c => c.ContentLink)
                        .ToArray();

                    return TransformedItem.Create(set, (IReadOnlyCollection<ContentReference>)categoriesToDelete);
                });
            }
        }
    }
}
