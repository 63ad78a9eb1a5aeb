/*
 * Looks up existing catalog categories by code for a given language. On the first request for a
 * language it loads every category once, parents first, and caches them. The result is a
 * case-insensitive code-to-category map, and a code with no match returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ExistingCategoryLookup<T> : IExistingCategoryLookup<T> where T : NodeContent
    {
        private readonly ICategoryLoader<T> _categoryLoader;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        /// <summary>
        /// One map per language string, filled lazily and never cleared. Categories created after a
        /// language's first load are not found by this instance.
        /// </summary>
        private readonly IDictionary<string, IDictionary<string, T>> _cultureToCategoriesMap = new Dictionary<string, IDictionary<string, T>>();

        public ExistingCategoryLookup(
            ICategoryLoader<T> categoryLoader,
            LanguageSelectorFactory languageSelectorFactory)
        {
            if (categoryLoader == null)
            {
                throw new ArgumentNullException(nameof(categoryLoader));
            }

            if (languageSelectorFactory == null)
            {
                throw new ArgumentNullException(nameof(languageSelectorFactory));
            }

            this._categoryLoader = categoryLoader;
            this._languageSelectorFactory = languageSelectorFactory;
        }

        public T GetExistingOrNull(string language, string code)
        {
            // Both arguments are required, because each is used as a dictionary key.
            if (language == null)
            {
                throw new ArgumentNullException(nameof(language));
            }

            if (code == null)
            {
                throw new ArgumentNullException(nameof(code));
            }

            // Returns the type's default, null, when the code is not in the cached map.
            return GetExistingCategories(language).GetValueOrDefault(code);
        }

        private IDictionary<string, T> GetExistingCategories(string language)
        {
            // The loader runs only the first time a language is seen. Later calls reuse the cached
            // map.
            return this._cultureToCategoriesMap.GetOrAdd(language, this.LoadAllCategoriesInternal);
        }

        private IDictionary<string, T> LoadAllCategoriesInternal(string language)
        {
            var languageSelector = this._languageSelectorFactory.Create(language);

            // Codes are matched case-insensitively. Two categories whose codes differ only in case
            // make ToDictionary throw ArgumentException.
            return this._categoryLoader.LoadAll(languageSelector, SortOrder.ParentsFirst).ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase);
        }
    }
}
