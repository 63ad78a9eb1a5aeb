namespace Prinerio.Storefront.Connector.Catalog
{
    public interface IStoreDto
    {
        string RecordId { get; set; }
        string Name { get; set; }
    }
}
