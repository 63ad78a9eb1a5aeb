/*
 * Maps codes and record ids one-to-one by returning the input unchanged, null included, for
 * products, variations and kits.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
	public class EmptyCodeResolver : IProductCodeResolver, IVariationCodeResolver, IProductKitCodeResolver
	{
		public string ResolveCode(string id)
		{
			return id;
		}

		public string ResolveRecordId(string code)
		{
			return code;
		}
	}
}
