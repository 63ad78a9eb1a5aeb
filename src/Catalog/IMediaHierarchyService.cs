/*
 * Works on the media folder tree for a language selection: maps category references to content
 * folder references, synchronizes the media tree, and gives a fallback content folder.
 */
using System.Collections.Generic;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IMediaHierarchyService
	{
		Dictionary<ContentReference, ContentReference> GetCategoryToContentFolderMapping(ILanguageSelector languageSelector);
		void SynchronizeMediaTree(ILanguageSelector languageSelector);
        ContentReference GetContentFolderFallback(ILanguageSelector languageSelector);
    }
}
