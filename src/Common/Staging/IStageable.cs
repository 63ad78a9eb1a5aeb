/*
 * Lets an item carry the staging document it was read from.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
{
    public interface IStageable
    {
        StagingDocument Document { get; set; }
    }
}
