/*
 * Checks that staged product kit records become catalog bundles once the site runs. A bundle is
 * placed under its categories, linked to its entries group by group, carries the variation map as
 * JSON, and gets its relations as associations. The constructor stages a store, categories A and
 * B, product P1 with variations V1 and V2, and product P2 with V3, so kit entries have something
 * to resolve to. Each test then stages a kit, calls Run and reads results back through services
 * taken from the site, finding entries by code. Tests that run twice check that the later record
 * replaces the earlier links instead of adding to them.
 */
using System;
using System.IO;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Tests.Support;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.ProductKits
{
    public class ProductKitImportTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// CatalogSite and the constructor's staging.
        /// </summary>
        private readonly CatalogSite _site = new CatalogSite();

        public ProductKitImportTests()
        {
            _site.StageStore();
            // Reuses the category JSON from ProductImportTests, which gives A named Shirts and B
            // named Sale, both at the root.
            _site.Stage(StagingType.Category, "tree", Products.ProductImportTests.ShirtsAndSale, "en");
            _site.Stage(StagingType.Product, "P1", Product("P1", "Shirt", "[]", "V1", "V2"), "en");
            _site.Stage(StagingType.Product, "P2", Product("P2", "Tie", "[]", "V3"), "en");
        }

        /// <summary>
        /// Relations is inserted as raw JSON array text. Each variation id becomes an object with
        /// only a DistinctProductVariantId and empty properties, so Product("P2", "Tie", "[]",
        /// "V3") yields one variation, V3. Every product built here has A as both its primary and
        /// its only category.
        /// </summary>
        private static string Product(string id, string name, string relations, params string[] variations) =>
            $"{{ 'RecordId': '{id}', 'ProductName': '{name}', 'CategoryId': 'A', 'Categories': ['A'], 'DefaultProductProperties': [], 'Relations': {relations}, " +
            "'Variations': [" + string.Join(",", variations.Select(v => $"{{ 'DistinctProductVariantId': '{v}', 'DefaultProductVariationProperties': [] }}")) + "] }";

        /// <summary>
        /// The kit is always K1 named Outfit, with primary category A and extra category B. Its
        /// variation map is fixed to V1 -&gt; [V1, P2]. The groups argument is raw object text
        /// dropped between the array brackets, so several groups are passed as one comma-separated
        /// string.
        /// </summary>
        private static string Kit(string groups, string relations = "[]") =>
            "{ 'RecordId': 'K1', 'ProductKitName': 'Outfit', 'CategoryId': 'A', 'Categories': ['B'], 'DefaultProductKitProperties': [], " +
            $"'ProductKitGroups': [{groups}], 'ProductKitToVariationMap': {{ 'V1': ['V1', 'P2'] }}, 'Relations': {relations} }}";

        /// <summary>
        /// Catalog codes are the record id plus "_store1", so Link("A") is the content link of code
        /// A_store1.
        /// </summary>
        private ContentReference Link(string id) => _site.Get<ReferenceConverter>().GetContentLink(id + "_store1");

        [Fact]
        public void ProductKitBecomesABundleInItsCategoriesWithEntriesByGroupAndTheVariationMap()
        {
            // The Tie group lists the product P2 rather than a variation, so a group entry may
            // point at a product.
            _site.Stage(StagingType.ProductKit, "K1", Kit("{ 'GroupName': 'Shirt', 'RecordIds': ['V1', 'V2'] }, { 'GroupName': 'Tie', 'RecordIds': ['P2'] }"), "en");

            _site.Run();

            var bundle = _site.Get<IContentRepository>().Get<CatalogBundle>(Link("K1"));
            // Both Name and DisplayName come from ProductKitName, and the parent is the primary
            // category A.
            Assert.Equal(("K1_store1", "Outfit", "Outfit", Link("A")), (bundle.Code, bundle.Name, bundle.DisplayName, bundle.ParentLink));
            // The map was staged with single quotes but is stored as compact JSON with double
            // quotes, so it is serialized again rather than copied as text.
            Assert.Equal("{\"V1\":[\"V1\",\"P2\"]}", bundle.ProductKitToVariationMapJson);
            var relations = _site.Get<IRelationRepository>();
            // A is primary because it is the CategoryId. B comes only from Categories, so it is
            // linked but not primary.
            Assert.Equal(new[] { (Link("A"), true), (Link("B"), false) },
                relations.GetParents<NodeEntryRelation>(bundle.ContentLink).Select(x => (x.Parent, x.IsPrimary)).OrderBy(x => x.Parent.ID));
            // Children are not sorted here, so the expected order is group order, then record
            // order within each group.
            Assert.Equal(new[] { ("Shirt", Link("V1")), ("Shirt", Link("V2")), ("Tie", Link("P2")) },
                relations.GetChildren<BundleEntry>(bundle.ContentLink).Select(x => (x.GroupName, x.Child)));
        }

        [Fact]
        public void EntryDroppedFromTheKitIsUnlinkedFromTheBundle()
        {
            _site.Stage(StagingType.ProductKit, "K1", Kit("{ 'GroupName': 'Shirt', 'RecordIds': ['V1', 'V2'] }"), "en");
            _site.Run();
            // The staging key differs but the RecordId is still K1, so the second run updates the
            // same bundle with V1 left out.
            _site.Stage(StagingType.ProductKit, "K1 again", Kit("{ 'GroupName': 'Shirt', 'RecordIds': ['V2'] }"), "en");
            _site.Run();

            Assert.Equal(new[] { Link("V2") }, _site.Get<IRelationRepository>().GetChildren<BundleEntry>(Link("K1")).Select(x => x.Child));
        }

        [Fact]
        public void ProductKitWhoseCategoryIsNotThereYetIsCreatedInTheStoresCatalog()
        {
            // catalogOf, returned by SaveOtherCatalog, tells which catalog a content link lives
            // in.
            var catalogOf = _site.SaveOtherCatalog();
            // Category Z is never staged, so the kit cannot be placed under its category, and the
            // assertion expects it in store1.
            _site.Stage(StagingType.ProductKit, "K1", Kit("{ 'GroupName': 'Shirt', 'RecordIds': ['V1'] }").Replace("'CategoryId': 'A'", "'CategoryId': 'Z'"), "en");

            _site.Run();

            Assert.Equal("store1", catalogOf(Link("K1")));
        }

        [Fact]
        public void ProductKitWithAnUnknownEntryFails()
        {
            _site.Stage(StagingType.ProductKit, "K1", Kit("{ 'GroupName': 'Shirt', 'RecordIds': ['X'] }"), "en");

            var error = Assert.Throws<InvalidOperationException>(() => _site.Run());

            // The message names the raw record id X and the bundle's full code K1_store1.
            Assert.Equal("Variation X was missing when we tried to link it to Product Bundle K1_store1", error.Message);
        }

        [Fact]
        public void RelationsBecomeAssociationsInTheirGroupsAndDroppedOnesAreRemoved()
        {
            // P1 is restaged with two relations, one of them to the kit K1, so relation targets
            // can be bundles as well as products.
            _site.Stage(StagingType.Product, "P1", Product("P1", "Shirt", "[{ 'RelationName': 'Ties', 'RelatedProductRecordId': 'P2' }, { 'RelationName': 'Outfits', 'RelatedProductRecordId': 'K1' }]", "V1", "V2"), "en");
            _site.Stage(StagingType.ProductKit, "K1", Kit("{ 'GroupName': 'Shirt', 'RecordIds': ['V1'] }", "[{ 'RelationName': 'Shirts', 'RelatedProductRecordId': 'P1' }]"), "en");
            _site.Run();

            var associations = _site.Get<IAssociationRepository>();
            // The group name comes from RelationName. Ordering by it makes the comparison
            // independent of the order the repository returns.
            Assert.Equal(new[] { ("Outfits", Link("K1")), ("Ties", Link("P2")) },
                associations.GetAssociations(Link("P1")).Select(x => (x.Group.Name, x.Target)).OrderBy(x => x.Item1));
            Assert.Equal(new[] { ("Shirts", Link("P1")) }, associations.GetAssociations(Link("K1")).Select(x => (x.Group.Name, x.Target)));

            // The new staging key keeps the first P1 record. After this run only the Ties relation
            // is expected, so Outfits must be removed.
            _site.Stage(StagingType.Product, "P1 related again", Product("P1", "Shirt", "[{ 'RelationName': 'Ties', 'RelatedProductRecordId': 'P2' }]", "V1", "V2"), "en");
            _site.Run();

            Assert.Equal(new[] { Link("P2") }, associations.GetAssociations(Link("P1")).Select(x => x.Target));
        }

        [Fact]
        public void RelationsOfAProductThatIsNotInTheCatalogAreSkippedWithAWarning()
        {
            // P3 has an empty name and no variations, so no catalog entry is expected for it and
            // its relation to P2 has nothing to start from.
            _site.Stage(StagingType.Product, "P3", "{ 'RecordId': 'P3', 'ProductName': '', 'Variations': [], " +
                "'Relations': [{ 'RelationName': 'Ties', 'RelatedProductRecordId': 'P2' }] }", "en");

            _site.Run();

            Assert.Empty(_site.Get<IAssociationRepository>().GetReferringAssociations(Link("P2")));
            // The expected text must match the logged message exactly, including the missing space
            // after "P3.".
            Assert.Contains("Will not import product relations for product with id P3.The product does not exist in Episerver",
                File.ReadAllText(Path.Combine(_site.Directory, "logs", "progress.log")));
        }
    }
}
