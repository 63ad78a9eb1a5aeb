/*
 * Holds a settable JSON string that maps product kits to variations.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IBundleConfiguration
	{
        string ProductKitToVariationMapJson { get; set; } 
	}
}
