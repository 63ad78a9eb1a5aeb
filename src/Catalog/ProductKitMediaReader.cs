/*
 * Reads staged product kit media by pointing the shared MediaReader logic at the ProductKitMedia
 * staging type; loading and deserialization are inherited unchanged.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using Prinerio.Storefront.Connector.Common.Staging;

    public class ProductKitMediaReader : MediaReader
    {
        public ProductKitMediaReader(IStagingRepository stagingRepository, ISerializer serializer)
            : base(stagingRepository, serializer)
        {
        }

        protected override StagingType StagingType
        {
            get
            {
                return StagingType.ProductKitMedia;
            }
        }
    }
}
