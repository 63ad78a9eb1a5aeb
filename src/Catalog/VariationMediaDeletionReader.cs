/*
 * Reads staged variation media deletions by fixing the shared media deletion reader to the
 * variation media deletion staging type. All fetching and deserializing happens in the base class.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class VariationMediaDeletionReader<TMediaDeletion> : MediaDeletionReader<TMediaDeletion>
        where TMediaDeletion : class, IMediaDeletionDto, IStageable
    {
        public VariationMediaDeletionReader(IStagingRepository stagingRepository, ISerializer serializer)
            : base(stagingRepository, serializer)
        {
        }

        protected override StagingType StagingType => StagingType.VariationMediaDeletion;
    }
}
