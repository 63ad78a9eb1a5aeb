/*
 * Converts in both directions between a variation's code and its record id.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IVariationCodeResolver
	{
		string ResolveCode(string id);
		string ResolveRecordId(string code);
	}
}
