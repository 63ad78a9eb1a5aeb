namespace Prinerio.Storefront.Connector.Staging
{
    public interface IStageable
    {
        StagingDocument Document { get; set; }
    }
}
