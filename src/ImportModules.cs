/*
 * Holds the import module names as string constants. Catalog and staging each have a plain form
 * and an LsNav form.
 */
namespace Prinerio.Storefront.Connector
{
	public static class ImportModules
	{
		public const string Catalog = "Catalog";
		public const string LsNavCatalog = "LsNavCatalog";
		public const string Staging = "Staging";
		public const string LsNavStaging = "LsNavStaging";
		public const string Order = "Order";
		public const string Customer = "Customer";
	}
}
