/*
 * Converts in both directions between a catalog's code and its record id.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
	public interface ICatalogCodeResolver
	{
		string ResolveCode(string id);
		string ResolveRecordId(string code);
	}
}
