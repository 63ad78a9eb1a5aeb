/*
 * Publishes imported products and their variations to the commerce catalog and reconciles their
 * catalog relations. For each item, Write saves the product and its variations and fills the Child
 * links of the incoming category relations. It then compares the desired relations with the stored
 * ones to build add and remove lists, and applies additions before removals. Variations whose
 * product-variation relation was removed are force-deleted, and the saving and grouping steps are
 * virtual so subclasses can change them.
 */
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Logging;
using EPiServer.Security;
using Mediachase.Commerce.Catalog;
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductWriter<TProductDto, TProduct, TVariation> : IWriter<TProductDto, ProductToSave<TProduct, TVariation>>
        where TProductDto : IProductDto
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        private readonly IContentRepository _contentRepository;
        private readonly IRelationRepository _relationRepository;
        private readonly ReferenceConverter _referenceConverter;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly ILogger _logger;

        /// <summary>
        /// All five dependencies are required; the logger is the factory's ProgressLogger, and
        /// either a null factory or a null ProgressLogger throws ArgumentNullException naming
        /// loggerFactory.
        /// </summary>
        public ProductWriter(IContentRepository contentRepository, IRelationRepository relationRepository, ReferenceConverter referenceConverter, Logging.IStorefrontLoggerFactory loggerFactory, ILogMessageBuilder logMessageBuilder)
        {
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            _relationRepository = relationRepository ?? throw new ArgumentNullException(nameof(relationRepository));
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
            _logger = loggerFactory?.ProgressLogger ?? throw new ArgumentNullException(nameof(loggerFactory));
            _logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));
        }

        /// <summary>
        /// Write is an iterator, so nothing runs, not even the null check on transformedItems,
        /// until the result is enumerated; each step saves one item inside MonitorStep and then
        /// yields that same input item unchanged.
        /// </summary>
        public IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> Write(ImportContext context, IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            foreach (var item in transformedItems)
            {
                var productToSave = item.Target;

                profilingItem.MonitorStep(() =>
                {
                    var productLink = SaveProduct(productToSave.Product);

                    _logger.Information(_logMessageBuilder.Save(productToSave.Product));

                    // Replaces the reference Save returned with one built from the catalog entry
                    // ID and version argument 0, so the relation queries and comparisons below
                    // work on that link.
                    productLink = _referenceConverter.GetContentLink(productLink.ID, CatalogContentType.CatalogEntry, 0);

                    // Variations are saved here, before any relation is grouped, and their links
                    // are keyed by variation code for the lookup in
                    // SetContentReferenceOnRelations.
                    var variationLinks = GetVariationLinks(productToSave.Variations);

                    var relationsToAdd = new List<Relation>();
                    var relationsToRemove = new List<Relation>();

                    // Must run before GroupRelations: variation category relations are matched to
                    // each variation by their Child, which is only set here, and product category
                    // relations get the product as Child.
                    SetContentReferenceOnRelations(productToSave, variationLinks, productLink);
                    GroupRelations(productLink, productToSave, variationLinks.Select(x => x.Value).ToArray(), relationsToAdd, relationsToRemove);

                    _relationRepository.UpdateRelations(relationsToAdd);
                    _relationRepository.RemoveRelations(relationsToRemove);

                    // delete variations that no longer have relations to product
                    foreach (var relation in relationsToRemove.OfType<ProductVariation>())
                    {
                        // Only ProductVariation relations lead to deletion; removed category
                        // relations just detach the entry. Delete is called with forceDelete true
                        // and AccessLevel.NoAccess, so no permission check for the current user
                        // applies.
                        _contentRepository.Delete(relation.Child, true, AccessLevel.NoAccess);
                        _logger.Information(_logMessageBuilder.Delete<VariationContent>(relation.Child));
                    }
                });

                yield return item;
            }
        }

        /// <summary>
        /// Writes the freshly saved links into the incoming relation objects in place: every
        /// relation listed under a variation code gets that variation's link as Child, and every
        /// product category relation gets productLink.
        /// </summary>
        protected virtual void SetContentReferenceOnRelations(ProductToSave<TProduct, TVariation> productToSave, IDictionary<string, ContentReference> variationLinks, ContentReference productLink)
        {
            foreach (var variationCategoryRelation in productToSave.VariationCategoryRelations)
            {
                foreach (var nodeEntryRelation in variationCategoryRelation.Value)
                {
                    nodeEntryRelation.Child = variationLinks.GetValueOrDefault(variationCategoryRelation.Key);
                }
            }

            foreach (var productCategoryRelation in productToSave.ProductCategoryRelations)
            {
                productCategoryRelation.Child = productLink;
            }
        }

        /// <summary>
        /// Three passes fill the shared lists: the product's stored category parents against the
        /// desired product category relations, each variation's stored category parents against the
        /// desired relations pointing at it, and the product's stored ProductVariation children
        /// against the saved variation links. The lists are only appended to.
        /// </summary>
        protected virtual void GroupRelations(ContentReference productLink, ProductToSave<TProduct, TVariation> productToSave, IReadOnlyCollection<ContentReference> variationLinks,
            List<Relation> relationsToAdd, List<Relation> relationsToRemove)
        {
            var relationsForProduct = _relationRepository.GetParents<Relation>(productLink).ToArray();

            CategoryRelations(relationsForProduct.OfType<NodeEntryRelation>(), productToSave.ProductCategoryRelations, relationsToAdd, relationsToRemove);

            VariationCategoryRelations(variationLinks, productToSave.VariationCategoryRelations.SelectMany(x => x.Value), relationsToAdd, relationsToRemove);

            VariationProductRelations(_relationRepository.GetChildren<ProductVariation>(productLink), variationLinks, productLink, relationsToAdd, relationsToRemove);
        }

        private static void VariationProductRelations(IEnumerable<ProductVariation> productVariationRelations, IEnumerable<ContentReference> variationLinks, ContentReference productLink,
            List<Relation> relationsToAdd, List<Relation> relationsToRemove)
        {
            var updatedRelations = ContentRelationMapper<ProductVariation>.GetRelations(productVariationRelations, variationLinks, productLink);

            relationsToAdd.AddRange(updatedRelations.RelationsToAddOrUpdate);
            relationsToRemove.AddRange(updatedRelations.RelationsToRemove);
        }

        private static void CategoryRelations(IEnumerable<NodeEntryRelation> productNodeRelations, IEnumerable<NodeEntryRelation> productNodeEntryRelations,
            List<Relation> relationsToAdd, List<Relation> relationsToRemove)
        {
            var updatedRelations = ContentRelationMapper<NodeEntryRelation>.GetRelations(productNodeRelations, productNodeEntryRelations, ContentRelationMapper<NodeEntryRelation>.CompareNodeEntryRelations);
            relationsToAdd.AddRange(updatedRelations.RelationsToAddOrUpdate.ToList());
            relationsToRemove.AddRange(updatedRelations.RelationsToRemove.ToList());
        }

        private void VariationCategoryRelations(IEnumerable<ContentReference> variationLinks, IEnumerable<NodeEntryRelation> variationNodeEntryRelations,
            List<Relation> relationsToAdd, List<Relation> relationsToRemove)
        {
            var sourceNodeEntryRelations = variationNodeEntryRelations.ToList();
            foreach (var variationLink in variationLinks)
            {
                var variationCategoryRelations = _relationRepository.GetParents<NodeEntryRelation>(variationLink);

                // Only desired relations whose Child equals this variation, ignoring the work ID,
                // are compared with its stored parents, so each variation is reconciled on its
                // own; the source list was materialized once because it is filtered again for
                // every variation.
                CategoryRelations(variationCategoryRelations, sourceNodeEntryRelations.Where(x => x.Child.CompareToIgnoreWorkID(variationLink)), relationsToAdd, relationsToRemove);
            }
        }

        private Dictionary<string, ContentReference> GetVariationLinks(IEnumerable<TVariation> variations)
        {
            var contentLinks = new Dictionary<string, ContentReference>();
            foreach (var variation in variations)
            {
                var variationLink = this.SaveVariation(variation);
                var contentLink = _referenceConverter.GetContentLink(variationLink.ID, CatalogContentType.CatalogEntry, 0);

                // Dictionary.Add throws ArgumentException if two variations share a code, after
                // the second one has already been saved.
                contentLinks.Add(variation.Code, contentLink);
            }
            return contentLinks;
        }

        /// <summary>
        /// Products and variations are published with AccessLevel.NoAccess, which skips the
        /// permission check for the current user.
        /// </summary>
        protected virtual ContentReference SaveProduct(TProduct product)
        {
            return _contentRepository.Save(product, SaveAction.Publish, AccessLevel.NoAccess);
        }

        protected virtual ContentReference SaveVariation(TVariation variation)
        {
            return _contentRepository.Save(variation, SaveAction.Publish, AccessLevel.NoAccess);
        }
    }
}
