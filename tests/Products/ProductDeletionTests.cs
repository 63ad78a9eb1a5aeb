/*
 * Checks that staged deletion records remove products and variations, and that a product left with
 * no variations is removed too. The first run creates three products using the Product and
 * Variation builders from ProductImportTests. The second run processes the deletions and a Sku
 * record, then the test checks which codes still resolve and that both staging types are empty.
 */
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Tests.Support;
using Xunit;
using static Prinerio.Storefront.Connector.Tests.Products.ProductImportTests;

namespace Prinerio.Storefront.Connector.Tests.Products
{
    public class ProductDeletionTests
    {
        private readonly CatalogSite _site = new CatalogSite();

        /// <summary>
        /// An id exists when its code, id + "_store1", resolves to a non-empty content link.
        /// </summary>
        private bool Exists(string id) => !ContentReference.IsNullOrEmpty(_site.Get<ReferenceConverter>().GetContentLink(id + "_store1"));

        [Fact]
        public void DeletionsDeleteProductsAndVariationsAndTheProductsLeftWithoutVariationsThenTheirStagingIsCleared()
        {
            _site.StageStore();
            _site.Stage(StagingType.Product, "P1", Product("P1", "Shirt", Variation("V1")), "en");
            _site.Stage(StagingType.Product, "P2", Product("P2", "Shoe", Variation("V3"), Variation("V4")), "en");
            _site.Stage(StagingType.Product, "P3", Product("P3", "Hat", Variation("V5"), Variation("V6")), "en");
            _site.Run();

            foreach (var id in new[] { "P1", "V3", "V5", "V6" })
            {
                _site.Stage(StagingType.ProductDeletion, "delete " + id, $"{{ 'RecordId': '{id}' }}", "en");
            }
            // An Sku record with an empty body is staged alongside the deletions, and the last
            // assertion expects it to be cleared as well.
            _site.Stage(StagingType.Sku, "sku", "{ }");
            _site.Run();

            // P1 is deleted directly. P2 keeps V4, so it survives the loss of V3. P3 loses both V5
            // and V6, so it goes although no deletion names it.
            Assert.Equal(new[] { false, true, false, true, false, false, false }, new[] { "P1", "P2", "V3", "V4", "P3", "V5", "V6" }.Select(Exists));
            Assert.Empty(_site.Staging.GetAllOfType(StagingType.ProductDeletion, CatalogSite.StoreId, "check").Items);
            Assert.Empty(_site.Staging.GetAllOfType(StagingType.Sku, CatalogSite.StoreId, "check").Items);
        }
    }
}
