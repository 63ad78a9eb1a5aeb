/*
 * Reads staged product kit media DTOs. It reuses the base MediaReader for loading and
 * deserialization and only chooses the ProductKitMedia staging type.
 */
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductKitMediaReader<TEntryMediaDto> : MediaReader<TEntryMediaDto>
        where TEntryMediaDto : class, IStageable, IEntryMediaDto
    {
        public ProductKitMediaReader(
            IStagingRepository stagingRepository,
            ISerializer serializer)
            : base(stagingRepository, serializer)
        {
        }

        /// <summary>
        /// This selects which staged documents the base reader fetches.
        /// </summary>
        protected override StagingType StagingType => StagingType.ProductKitMedia;
    }
}
