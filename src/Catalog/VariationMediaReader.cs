/*
 * Reads staged variation media by giving the base media reader the VariationMedia staging type.
 */
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class VariationMediaReader : MediaReader
    {
        public VariationMediaReader(IStagingRepository stagingRepository, ISerializer serializer) : base(stagingRepository, serializer)
        {
        }

        protected override StagingType StagingType { get { return StagingType.VariationMedia; } }
    }
}
