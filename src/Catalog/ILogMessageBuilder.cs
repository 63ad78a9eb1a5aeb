/*
 * Builds log message strings for saving or deleting catalog content, taking either the content
 * itself or, for deletes, a reference plus its content type.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Catalog
{
	public interface ILogMessageBuilder
	{
		string Save(CatalogContentBase content);
		string Delete(CatalogContentBase content);
		string Delete<T>(ContentReference contentReference) where T : CatalogContentBase;
	}
}
