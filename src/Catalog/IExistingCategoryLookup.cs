/*
 * Finds a category node by language and code, or returns null when there is none.
 */
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IExistingCategoryLookup<out T> where T: NodeContent
	{
		T GetExistingOrNull(string language, string code);
	}
}
