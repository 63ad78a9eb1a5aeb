/*
 * Reads category media records staged under StagingType.NodeMedia; all reading and deserializing
 * is left to the MediaReader base, and this type only supplies the staging type.
 */
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryMediaReader<TEntryMediaDto> : MediaReader<TEntryMediaDto>
        where TEntryMediaDto : class, IEntryMediaDto, IStageable
    {
        public CategoryMediaReader(IStagingRepository stagingRepository, ISerializer serializer)
            :base(stagingRepository, serializer)
        {
            
        }

        protected override StagingType StagingType => StagingType.NodeMedia;
    }
}
