/*
 * Converts in both directions between a category's code and its record id.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
	public interface ICategoryCodeResolver
	{
		string ResolveCode(string id);
		string ResolveRecordId(string code);
	}
}
