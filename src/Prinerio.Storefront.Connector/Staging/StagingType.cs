namespace Prinerio.Storefront.Connector.Staging
{
    public enum StagingType
    {
        Category = 1,
        Product = 2,
        ProductDeletion = 3,
        ProductMedia = 4,
        VariationMedia = 5,
        Store = 6,
        ProductKit = 7,
        ProductKitMedia = 8,
        CategoryMedia = 9
    }
}
