/*
 * Reads staged product media by giving MediaReader the ProductMedia staging type; querying, lazy
 * deserialization and document attachment all come from the base class.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using Prinerio.Storefront.Connector.Common.Staging;

    public class ProductMediaReader : MediaReader
    {
        public ProductMediaReader(IStagingRepository stagingRepository, ISerializer serializer)
            : base(stagingRepository, serializer)
        {
        }

        protected override StagingType StagingType
        {
            get
            {
                return StagingType.ProductMedia;
            }
        }
    }
}
