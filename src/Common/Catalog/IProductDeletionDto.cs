/*
 * Identifies a product to remove by record, language, catalog and tag.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IProductDeletionDto
    {
        string RecordId { get; set; }
        string LanguageId { get; set; }
        string CatalogId { get; set; }
        string Tag { get; set; }
    }
}
