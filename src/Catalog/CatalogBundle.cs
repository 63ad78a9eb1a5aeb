using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    /// <summary>
    /// The site's product kit (bundle) content type.
    /// </summary>
    public class CatalogBundle : BundleContent, IBundleConfiguration
    {
        public virtual string ProductKitToVariationMapJson { get; set; }
    }
}
