/*
 * Tests how a staged store and its categories become catalog content. The store becomes the one
 * catalog under the root. Category trees and single category nodes become NodeContent, looked up
 * by record id plus the "_store1" suffix, and each kind of staged list is expected to be empty
 * after a run. Node and Tree build single-quoted JSON payloads. Category returns null when a code
 * no longer resolves, which is how pruning and deletion are checked. Several tests run twice to
 * show what a later run does to content from an earlier one.
 */
using System;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Tests.Support;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Categories
{
    public class CategoryImportTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own site with a
        /// freshly staged store.
        /// </summary>
        private readonly CatalogSite _site = new CatalogSite();

        public CategoryImportTests()
        {
            _site.StageStore();
        }

        /// <summary>
        /// A null parent is written as an unquoted JSON null. For example, Node("B", "A", "Boots")
        /// gives { 'RecordId': 'B', 'ParentCategory': 'A', 'Name': 'Boots', 'Properties': [] }.
        /// </summary>
        private static string Node(string id, string parent, string name) =>
            $"{{ 'RecordId': '{id}', 'ParentCategory': {(parent == null ? "null" : $"'{parent}'")}, 'Name': '{name}', 'Properties': [] }}";

        private static string Tree(params string[] nodes) => "{ 'Categories': [" + string.Join(",", nodes) + "] }";

        /// <summary>
        /// Single() also asserts that the root has exactly one catalog child.
        /// </summary>
        private CatalogContent Catalog() =>
            _site.Get<IContentRepository>().GetChildren<CatalogContent>(_site.Get<ReferenceConverter>().GetRootLink()).Single();

        private NodeContent Category(string id)
        {
            // Category codes carry the store id as a suffix, so "A" is looked up as "A_store1". An
            // empty link means no such category.
            var link = _site.Get<ReferenceConverter>().GetContentLink(id + "_store1");
            return ContentReference.IsNullOrEmpty(link) ? null : _site.Get<IContentRepository>().Get<NodeContent>(link);
        }

        [Fact]
        public void StoreBecomesACatalogNamedByTheStoreIdWithTheChannelLanguages()
        {
            _site.Run();

            var catalog = Catalog();
            Assert.Equal("store1", catalog.Name);
            Assert.Equal("en", catalog.DefaultLanguage);
            // The catalog takes its default language and language list from the channel staged by
            // StageStore.
            Assert.Equal(new[] { "en", "sv" }, catalog.CatalogLanguages);
            // The staged store entry is consumed by the run.
            Assert.Empty(_site.Staging.GetAllOfType(StagingType.Store, "store1", "Catalogs").Items);
        }

        [Fact]
        public void CategoryTreeIsWrittenThenMovedAndPrunedByALaterTree()
        {
            // First run: A at the top with B under it.
            _site.Stage(StagingType.Category, "tree", Tree(Node("A", null, "Shoes"), Node("B", "A", "Boots")), "en");
            _site.Run();

            var a = Category("A");
            // In the default language, Name and DisplayName are the same, and a top-level category
            // hangs directly under the catalog.
            Assert.Equal(("Shoes", "Shoes", Catalog().ContentLink.ID), (a.Name, a.DisplayName, a.ParentLink.ID));
            Assert.Equal(a.ContentLink.ID, Category("B").ParentLink.ID);
            Assert.Empty(_site.Staging.GetAllOfType(StagingType.Category, "store1", "Category tree", "en").Items);

            // The second tree names only B, at the top level. The run must delete A and move B
            // under the catalog, not just add to the earlier tree.
            _site.Stage(StagingType.Category, "tree 2", Tree(Node("B", null, "Boots")), "en");
            _site.Run();

            Assert.Null(Category("A"));
            Assert.Equal(Catalog().ContentLink.ID, Category("B").ParentLink.ID);
        }

        [Fact]
        public void CategoryNameStaysThatOfTheDefaultLanguage()
        {
            _site.Stage(StagingType.Category, "tree en", Tree(Node("A", null, "Shoes")), "en");
            _site.Stage(StagingType.Category, "tree sv", Tree(Node("A", null, "Skor")), "sv");
            _site.Run();

            var a = Category("A");
            // The sv tree does not rename the node. Name stays "Shoes" from en, while the display
            // name read here is the Swedish "Skor".
            Assert.Equal(("Shoes", "Skor"), (a.Name, a.DisplayName));
        }

        [Fact]
        public void CategoryNodesFindTheirParentInTheRunOrInTheCatalog()
        {
            _site.Stage(StagingType.CategoryNode, "A", Node("A", null, "Shoes"), "en");
            _site.Stage(StagingType.CategoryNode, "B", Node("B", "A", "Boots"), "en");
            _site.Run();
            // C is staged in a later run, so its parent A can only be found in the catalog, not
            // among the nodes of the same run.
            _site.Stage(StagingType.CategoryNode, "C", Node("C", "A", "Sandals"), "en");
            _site.Run();

            var a = Category("A");
            Assert.Equal(("Shoes", "Shoes", Catalog().ContentLink.ID), (a.Name, a.DisplayName, a.ParentLink.ID));
            Assert.Equal(a.ContentLink.ID, Category("B").ParentLink.ID);
            Assert.Equal(a.ContentLink.ID, Category("C").ParentLink.ID);
            Assert.Empty(_site.Staging.GetAllOfType(StagingType.CategoryNode, "store1", "Category nodes", "en").Items);
        }

        [Fact]
        public void CategoryNodeWithAnUnknownParentFails()
        {
            _site.Stage(StagingType.CategoryNode, "B", Node("B", "X", "Boots"), "en");

            // Parent X is neither staged nor in the catalog, so the run throws with a message
            // naming both ids.
            var error = Assert.Throws<InvalidOperationException>(() => _site.Run());

            Assert.Equal("Parent category X was missing when we tried to create category B", error.Message);
        }

        [Fact]
        public void CategoryNodeDeletionRemovesTheCategory()
        {
            _site.Stage(StagingType.CategoryNode, "A", Node("A", null, "Shoes"), "en");
            _site.Run();
            // A deletion payload needs only the record id.
            _site.Stage(StagingType.CategoryNodeDeletion, "delete A", "{ 'RecordId': 'A' }", "en");
            _site.Run();

            Assert.Null(Category("A"));
            Assert.Empty(_site.Staging.GetAllOfType(StagingType.CategoryNodeDeletion, "store1", "Category node deletions", "en").Items);
        }
    }
}
