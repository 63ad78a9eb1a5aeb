/*
 * Converts in both directions between a product's code and its record id.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IProductCodeResolver
	{
		string ResolveCode(string id);
		string ResolveRecordId(string code);
	}
}
