/*
 * Works out which existing categories to delete: for each incoming category collection it yields
 * the content links of every stored category whose code is not in that collection. Transform is an
 * iterator, so even the null check on items runs only when the result is first enumerated.
 */
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
	public class CategoryDeletionTransformer<T> : ITransformer<IReadOnlyCollection<CategoryDto>, IReadOnlyCollection<ContentReference>> where T : NodeContent
	{
		private readonly ICategoryLoader<T> _categoryLoader;
		private readonly ICategoryCodeResolver _categoryCodeResolver;
		private readonly LanguageSelectorFactory _languageSelectorFactory;

		public CategoryDeletionTransformer(ICategoryLoader<T> categoryLoader, ICategoryCodeResolver categoryCodeResolver, LanguageSelectorFactory languageSelectorFactory)
		{
			if (categoryLoader == null)
			{
				throw new ArgumentNullException("categoryLoader");
			}
			if (categoryCodeResolver == null)
			{
				throw new ArgumentNullException("categoryCodeResolver");
			}
			if (languageSelectorFactory == null)
			{
				throw new ArgumentNullException("languageSelectorFactory");
			}

			_categoryLoader = categoryLoader;
			_categoryCodeResolver = categoryCodeResolver;
			_languageSelectorFactory = languageSelectorFactory;
		}

		public IEnumerable<TransformedItem<IReadOnlyCollection<CategoryDto>, IReadOnlyCollection<ContentReference>>> Transform(ImportContext context, IEnumerable<IReadOnlyCollection<CategoryDto>> items, IRuntimeProfilingItem profilingItem)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			foreach (var collection in items)
			{
				// Codes are compared ignoring case. With incoming codes {A, B} and stored
				// categories A, b and C, only C is marked for deletion.
				var codesToKeep = profilingItem.Monitor(() => collection
					.Select(category => _categoryCodeResolver.ResolveCode(category.RecordId))
					.ToHashSet(StringComparer.OrdinalIgnoreCase));

				// yield break ends the whole sequence, so no collection after an empty one is
				// processed either.
				if (!codesToKeep.Any())
				{
					// Don't delete anything if we don't have any categories
					// This is mostly for protection against invalid imports
					yield break;
				}

				yield return profilingItem.MonitorStep(() =>
				{
					LanguageSelector languageSelector = _languageSelectorFactory.Create(context.Language);
					// Categories are loaded afresh inside each step, in the context's language.
					// The order requested as ChildrenFirst is kept by Where and Select, and it
					// reaches the deletion writer unchanged.
					var categories = _categoryLoader.LoadAll(languageSelector, SortOrder.ChildrenFirst);
					var categoryLinksToDelete = categories.Where(c => !codesToKeep.Contains(c.Code)).Select(c => c.ContentLink).ToArray();
					return TransformedItem.Create<IReadOnlyCollection<CategoryDto>, IReadOnlyCollection<ContentReference>>(collection, categoryLinksToDelete);
				});
			}
		}
	}
}
