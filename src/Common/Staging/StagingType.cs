/*
 * Names the kinds of staged document, and so which records a reader loads.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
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
        CategoryMedia = 9,
        /// <summary>
        /// NodeMedia is an alias, so it equals CategoryMedia (9) and both names compare equal.
        /// </summary>
        NodeMedia = CategoryMedia,
        CategoryNode = 10,
        CategoryNodeDeletion = 11,
        PriceSetDto = 12,
        PriceDeletion = 13,
        ProductMediaDeletion = 14,
        VariationMediaDeletion = 15,
        CategoryMediaDeletion = 16,
        Sku = 17
    }
}
