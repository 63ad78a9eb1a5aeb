/*
 * Holds one product kit import unit: the bundle content, its bundle entries and its category
 * relations. The bundle and entries are fixed at construction. The relations are the only part
 * that can be replaced, as the parent category patcher does.
 */
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductKitToSave<TProductKit> where TProductKit : BundleContent
    {
        private readonly TProductKit _bundle;
        private readonly IReadOnlyCollection<BundleEntry> _bundleEntries;
        private IReadOnlyCollection<NodeEntryRelation> _categoryRelations;

        public ProductKitToSave(TProductKit bundle, IReadOnlyCollection<BundleEntry> bundleEntries)
        {
            _bundle = bundle;
            _bundleEntries = bundleEntries;
            // Relations start as an empty list, so readers get a collection rather than null until
            // a patcher assigns one.
            _categoryRelations = new List<NodeEntryRelation>();
        }

        public TProductKit Bundle => _bundle;

        public IReadOnlyCollection<NodeEntryRelation> CategoryRelations
        {
            get { return _categoryRelations; }
            // The setter replaces the whole collection and does not merge with the old one.
            set { _categoryRelations = value; }
        }

        public IReadOnlyCollection<BundleEntry> BundleEntries => _bundleEntries;
    }
}
