/*
 * One named link from a product to another product's record id.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    public class RelationDto
    {
        public string RelationName { get; set; }

        public string RelatedProductRecordId { get; set; }
    }
}
