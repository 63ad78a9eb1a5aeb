/*
 * Loads all category nodes of type T for a language selection, parents first unless another
 * SortOrder is passed.
 */
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Catalog
{
	public interface ICategoryLoader<out T> where T : NodeContent
	{
		IEnumerable<T> LoadAll(ILanguageSelector languageSelector, SortOrder order = SortOrder.ParentsFirst);
	}
}
