/*
 * Reads variation media from staging by fixing the staging type to VariationMedia; all other
 * reading behaviour comes from MediaReader.
 */
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class VariationMediaReader<TEntryMediaDto> : MediaReader<TEntryMediaDto> where TEntryMediaDto : class, IEntryMediaDto, IStageable
    {
        public VariationMediaReader(IStagingRepository stagingRepository, ISerializer serializer)
            : base(stagingRepository, serializer)
        {
        }

        protected override StagingType StagingType
        {
            get { return StagingType.VariationMedia; }
        }
    }
}
