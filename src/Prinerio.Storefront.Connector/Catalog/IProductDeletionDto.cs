namespace Prinerio.Storefront.Connector.Catalog
{
    public interface IProductDeletionDto
    {
        long RecordId { get; set; }
        string LanguageId { get; set; }
        long CatalogId { get; set; }
        string Tag { get; set; }
    }
}
