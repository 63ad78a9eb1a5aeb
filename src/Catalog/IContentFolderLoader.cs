/*
 * Loads content folders for a language selection in a chosen order, parents first by default, and
 * returns the root folder for that selection.
 */
using System.Collections.Generic;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IContentFolderLoader<out TContentFolder> where TContentFolder : ContentFolder
	{
		IEnumerable<TContentFolder> LoadAll(ILanguageSelector languageSelector, SortOrder order = SortOrder.ParentsFirst);
		TContentFolder GetRootContentFolder(ILanguageSelector languageSelector);
	}
}
