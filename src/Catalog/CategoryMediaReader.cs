/*
 * Reuses MediaReader's staged-media reading and only points it at the CategoryMedia staging type
 * through the overridden StagingType property.
 */
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryMediaReader : MediaReader
    {
        public CategoryMediaReader(IStagingRepository stagingRepository, ISerializer serializer) : base(stagingRepository, serializer)
        {
        }

        protected override StagingType StagingType
        {
            get { return StagingType.CategoryMedia; }
        }
    }
}
