/*
 * Converts in both directions between a product kit's code and its record id.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IProductKitCodeResolver
	{
		string ResolveCode(string id);
		string ResolveRecordId(string code);
	}
}
