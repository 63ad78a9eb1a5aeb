/*
 * Tests how staged product records become catalog products and variations. The tests cover names
 * and display names, parent and category links, and variation links. They also cover a second
 * language, the fallback to the store's catalog and variations dropped on a later run. The
 * constructor stages the store and the two root categories A and B. The JSON builders are internal
 * so that the kit and deletion tests reuse them. Helpers read results back by code with the
 * "_store1" suffix, which lets a test assert that something does not exist as well as what it
 * contains.
 */
using System.IO;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Tests.Support;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Products
{
    public class ProductImportTests
    {
        private readonly CatalogSite _site = new CatalogSite();

        public ProductImportTests()
        {
            _site.StageStore();
            _site.Stage(StagingType.Category, "tree", ShirtsAndSale, "en");
        }

        /// <summary>
        /// Single-quoted JSON. A null ParentCategory puts both categories at the root.
        /// </summary>
        internal const string ShirtsAndSale = "{ 'Categories': [" +
            "{ 'RecordId': 'A', 'ParentCategory': null, 'Name': 'Shirts', 'Properties': [] }," +
            "{ 'RecordId': 'B', 'ParentCategory': null, 'Name': 'Sale', 'Properties': [] }] }";

        /// <summary>
        /// Color and size default to null and are interpolated as empty strings, so Variation("V2")
        /// stages 'Color': '' and 'Size': ''.
        /// </summary>
        internal static string Variation(string id, string color = null, string size = null) =>
            $"{{ 'DistinctProductVariantId': '{id}', 'Color': '{color}', 'Size': '{size}', 'DefaultProductVariationProperties': [] }}";

        /// <summary>
        /// Every product built here has A as its primary category and B as an extra one, which is
        /// where the expected A_store1* and B_store1 come from.
        /// </summary>
        internal static string Product(string id, string name, params string[] variations) =>
            $"{{ 'RecordId': '{id}', 'ProductName': '{name}', 'CategoryId': 'A', 'Categories': ['B'], 'DefaultProductProperties': [], 'Relations': [], " +
            $"'Variations': [{string.Join(",", variations)}] }}";

        private T Entry<T>(string id) where T : CatalogContentBase
        {
            var link = _site.Get<ReferenceConverter>().GetContentLink(id + "_store1");
            // Returns null instead of loading when the code does not resolve, so tests can assert
            // that an entry was never created.
            return ContentReference.IsNullOrEmpty(link) ? null : _site.Get<IContentRepository>().Get<T>(link);
        }

        /// <summary>
        /// Returns the sorted codes of the parent's children reached through relations of type T.
        /// </summary>
        private string[] Children<T>(IContent parent) where T : Relation =>
            _site.Get<IRelationRepository>().GetChildren<T>(parent.ContentLink).Select(x => _site.Get<ReferenceConverter>().GetCode(x.Child)).OrderBy(x => x).ToArray();

        /// <summary>
        /// Appends "*" to the primary parent's code and sorts the result, giving for example
        /// A_store1*, B_store1.
        /// </summary>
        private string[] Categories(IContent entry) =>
            _site.Get<IRelationRepository>().GetParents<NodeEntryRelation>(entry.ContentLink)
                .Select(x => _site.Get<ReferenceConverter>().GetCode(x.Parent) + (x.IsPrimary ? "*" : "")).OrderBy(x => x).ToArray();

        [Fact]
        public void ProductsBecomeProductsWithTheirVariationsLinkedToTheirCategories()
        {
            _site.Stage(StagingType.Product, "P1", Product("P1", "Shirt", Variation("V1", "Red", "M"), Variation("V2")), "en");
            // The name is only whitespace. The assertions below expect neither P2 nor its
            // variation V3 to be created.
            _site.Stage(StagingType.Product, "P2", Product("P2", " ", Variation("V3")), "en");

            _site.Run();

            var product = Entry<ProductContent>("P1");
            var v1 = Entry<VariationContent>("V1");
            var category = Entry<NodeContent>("A");
            Assert.Equal(("Shirt", "Shirt", category.ContentLink.ID), (product.Name, product.DisplayName, product.ParentLink.ID));
            // The variation name is the product name, " - ", then color and size joined by ", ":
            // Shirt, Red and M give "Shirt - Red, M".
            Assert.Equal(("Shirt - Red, M", "Shirt - Red, M", category.ContentLink.ID), (v1.Name, v1.DisplayName, v1.ParentLink.ID));
            // V2 has empty color and size, so its display name is the bare product name with no
            // separator.
            Assert.Equal("Shirt", Entry<VariationContent>("V2").DisplayName);
            Assert.Equal(new[] { "V1_store1", "V2_store1" }, Children<ProductVariation>(product));
            Assert.Equal(new[] { "A_store1*", "B_store1" }, Categories(product));
            Assert.Equal(new[] { "A_store1*", "B_store1" }, Categories(v1));
            Assert.Null(Entry<ProductContent>("P2"));
            Assert.Null(Entry<VariationContent>("V3"));
        }

        [Fact]
        public void ProductNameStaysThatOfTheDefaultLanguage()
        {
            _site.Stage(StagingType.Product, "P1", Product("P1", "Shirt", Variation("V1", "Red")), "en");
            // Same staging key, with the language told apart by the last argument.
            _site.Stage(StagingType.Product, "P1", Product("P1", "Skjorta", Variation("V1", "Röd")), "sv");

            _site.Run();

            // Name keeps the en value, while DisplayName reads the sv value.
            Assert.Equal(("Shirt", "Skjorta"), (Entry<ProductContent>("P1").Name, Entry<ProductContent>("P1").DisplayName));
            Assert.Equal(("Shirt - Red", "Skjorta - Röd"), (Entry<VariationContent>("V1").Name, Entry<VariationContent>("V1").DisplayName));
        }

        [Fact]
        public void AProductWhoseCategoryIsNotThereYetIsCreatedInTheStoresCatalog()
        {
            var catalogOf = _site.SaveOtherCatalog();
            _site.Stage(StagingType.Product, "P1", Product("P1", "Shirt", Variation("V1")).Replace("'CategoryId': 'A'", "'CategoryId': 'Z'"), "en");

            _site.Run();

            Assert.Equal(("store1", "store1"), (catalogOf(Entry<ProductContent>("P1").ContentLink), catalogOf(Entry<VariationContent>("V1").ContentLink)));
        }

        [Fact]
        public void ASecondRunThatDropsAVariationUnlinksAndDeletesIt()
        {
            _site.Stage(StagingType.Product, "P1", Product("P1", "Shirt", Variation("V1", "Red"), Variation("V2", "Blue")), "en");
            _site.Run();

            // Restaging P1 without V2 should both unlink V2 from P1 and delete it.
            _site.Stage(StagingType.Product, "P1", Product("P1", "Shirt", Variation("V1", "Red")), "en");
            _site.Run();

            Assert.Equal(new[] { "V1_store1" }, Children<ProductVariation>(Entry<ProductContent>("P1")));
            Assert.Null(Entry<VariationContent>("V2"));
            // Only the start of the logged message is matched, since the rest contains a content
            // reference that varies.
            Assert.Contains("Content of type EPiServer.Commerce.Catalog.ContentTypes.VariationContent with Content Reference",
                File.ReadAllText(Path.Combine(_site.Directory, "logs", "progress.log")));
        }
    }
}
