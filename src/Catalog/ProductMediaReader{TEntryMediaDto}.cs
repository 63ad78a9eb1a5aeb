/*
 * Reads staged product media records; the base MediaReader does the reading and deserializing, and
 * this class only supplies the staging type.
 */
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductMediaReader<TEntryMediaDto> : MediaReader<TEntryMediaDto> where TEntryMediaDto : class, IEntryMediaDto, IStageable
    {

        public ProductMediaReader(IStagingRepository stagingRepository, ISerializer serializer) : base(stagingRepository, serializer)
        {
        }

        /// <summary>
        /// Selects which staged records the base reader loads.
        /// </summary>
        protected override StagingType StagingType
        {
            get { return StagingType.ProductMedia; }
        }
    }
}
