/*
 * Carries one product, its variations and their category relations through the import pipeline.
 * The product and its variations are fixed at construction. The two relation collections can be
 * replaced by later steps.
 */
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductToSave<TProduct, TVariation>
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        private readonly TProduct _product;

        private readonly IReadOnlyCollection<TVariation> _variations;

        /// <summary>
        /// Starts empty. The setter lets a later pipeline step assign the product's category links.
        /// </summary>
        private IReadOnlyCollection<NodeEntryRelation> _productCategoryRelations;

        /// <summary>
        /// A string-keyed map of relation lists for the variations. It starts empty and can be
        /// replaced through its setter.
        /// </summary>
        private IDictionary<string, IReadOnlyCollection<NodeEntryRelation>> _variationCategoryRelations;

        public ProductToSave(TProduct product, IReadOnlyCollection<TVariation> variations)
        {
            this._product = product;
            this._variations = variations;

            // Initialised to empty collections, so readers get an empty result rather than null
            // unless a caller assigns null.
            this._productCategoryRelations = new List<NodeEntryRelation>();
            this._variationCategoryRelations = new Dictionary<string, IReadOnlyCollection<NodeEntryRelation>>();
        }

        public TProduct Product => this._product;

        public IReadOnlyCollection<NodeEntryRelation> ProductCategoryRelations
        {
            get => this._productCategoryRelations;
            set => this._productCategoryRelations = value;
        }

        public IReadOnlyCollection<TVariation> Variations => this._variations;

        public IDictionary<string, IReadOnlyCollection<NodeEntryRelation>> VariationCategoryRelations
        {
            get => this._variationCategoryRelations;
            set => this._variationCategoryRelations = value;
        }
    }
}
