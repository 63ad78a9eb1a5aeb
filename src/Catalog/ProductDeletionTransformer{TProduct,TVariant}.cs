/*
 * Turns deletion records into entities to delete. Each record ID is resolved to a product code or,
 * failing that, a variation code, and the matching catalog content is loaded in the import's
 * language. Records are handled in chunks of 100. Within each chunk, the product-variation links
 * are grouped by Source, and any Source whose every Target is among the chunk's variations is
 * loaded and attached to the variation's entity. Transform only stores the profiling item and
 * language selector and returns a lazy sequence, so chunks are processed only when the result is
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public partial class ProductDeletionTransformer<TProduct, TVariant> : ITransformer<ProductDeletionDto, EntityToDelete<TProduct, TVariant>>
        where TProduct : ProductContent
        where TVariant : VariationContent
    {
        #region Members

        private readonly IContentRepository _contentRepository;
        private readonly ReferenceConverter _referenceConverter;
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly IVariationCodeResolver _variationCodeResolver;
        private readonly ILinksRepository _linksRepository;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        /// <summary>
        /// Set by each Transform call and read by TransformChunk during enumeration, so they hold
        /// the values of the most recent call on this instance.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;
        private LanguageSelector _languageSelector;

        #endregion

        public ProductDeletionTransformer(IContentRepository contentRepository,
            ReferenceConverter referenceConverter,
            IProductCodeResolver productCodeResolver,
            IVariationCodeResolver variationCodeResolver,
            ILinksRepository linksRepository,
            LanguageSelectorFactory languageSelectorFactory)
        {
            if (contentRepository == null)
                throw new ArgumentNullException("contentRepository");
            if (referenceConverter == null)
                throw new ArgumentNullException("referenceConverter");
            if (productCodeResolver == null)
                throw new ArgumentNullException("productCodeResolver");
            if (variationCodeResolver == null)
                throw new ArgumentNullException("variationCodeResolver");
            if (linksRepository == null)
                throw new ArgumentNullException("linksRepository");
            if (languageSelectorFactory == null)
                throw new ArgumentNullException("languageSelectorFactory");

            _contentRepository = contentRepository;
            _referenceConverter = referenceConverter;
            _productCodeResolver = productCodeResolver;
            _variationCodeResolver = variationCodeResolver;
            _linksRepository = linksRepository;
            _languageSelectorFactory = languageSelectorFactory;
        }

        public IEnumerable<TransformedItem<ProductDeletionDto, EntityToDelete<TProduct, TVariant>>>Transform(ImportContext context, IEnumerable<ProductDeletionDto> items, 
            IRuntimeProfilingItem profilingItem)
        {
            // Transform is not an iterator, so a null items argument throws at call time rather
            // than on first enumeration.
            if (items == null)
                throw new ArgumentNullException("items");

            _profilingItem = profilingItem;
            _languageSelector = _languageSelectorFactory.Create(context.Language);

            // Chunking gives one reference lookup and one content load per 100 records instead of
            // one per record.
            return items.ToChunks(100).SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<ProductDeletionDto, EntityToDelete<TProduct, TVariant>>> TransformChunk(IReadOnlyCollection<ProductDeletionDto> deletions )
        {
            // References must be resolved before content can be loaded, and variations must be
            // loaded before ProductsToDelete can read their links.
            var contentReferences = _profilingItem.Monitor(() => GetContentReferences(deletions));
            var loadedContent = _profilingItem.Monitor(() => _contentRepository.GetItems(contentReferences, _languageSelector.Language).ToList());
            var products = loadedContent.OfType<TProduct>();
            // Variations are keyed by code so a record can be matched by its resolved variation
            // code; two loaded variations with the same code would make ToDictionary throw.
            var variationContent = loadedContent.OfType<TVariant>().ToDictionary(VariationResolver.GetVariationCode);

            // ToList runs the link grouping inside Monitor, so its cost is recorded there rather
            // than wherever the result is later read.
            var productsToDelete = _profilingItem.Monitor(() => ProductsToDelete(variationContent).ToList());

            // Loads the Sources found by ProductsToDelete, adds them to the products requested
            // directly, and keeps one product per code so that ToDictionary never meets a
            // duplicate key.
            var productsMap =
                products.Concat(_contentRepository.GetItems(
                    productsToDelete.Select(x => x.Value)
                        .SelectMany(x => x), _languageSelector.Language).OfType<TProduct>())
                    .Distinct(ProductResolver.GetProductCode)
                    .ToDictionary(ProductResolver.GetProductCode);

            // Each record is tried as a product first, then as a variation; a record matching
            // neither yields nothing, so the output can be shorter than the chunk.
            foreach (var deletion in deletions)
            {
                var transformedItemForProduct = GetTransformedItemForProduct(deletion, productsMap);
                if (transformedItemForProduct != null)
                {
                    yield return transformedItemForProduct;
                    continue;
                }
                var transformedItemForVariation = GetTransformedItemForVariation(deletion,variationContent, productsToDelete, productsMap);
                if (transformedItemForVariation != null)
                {
                    yield return transformedItemForVariation;
                    continue;
                }
            }
        }

        /// <summary>
        /// Tries the product code first and the variation code only when no product reference
        /// exists; records that resolve to neither are dropped, so the list can be shorter than the
        /// input.
        /// </summary>
        private List<ContentReference> GetContentReferences(IEnumerable<ProductDeletionDto> deletions)
        {
            var contentReferences = new List<ContentReference>();
            foreach (var recordId in deletions.Select(x => x.RecordId))
            {
                var productContentReference = GetProductContentReference(recordId);
                if (productContentReference!=null)
                {
                    contentReferences.Add(productContentReference);
                }
                else
                {
                    var variationContentReference = GetVariationContentReference(recordId);
                    if (variationContentReference != null)
                    {
                        contentReferences.Add(variationContentReference);
                    }
                }
            }
            return contentReferences;
        }

        /// <summary>
        /// Returns null for an empty reference or one with ID 0, so callers can test for absence
        /// with a single null check.
        /// </summary>
        private ContentReference GetVariationContentReference(long recordId)
        {
            var variationCode = _variationCodeResolver.ResolveCode(recordId);

            var variationContentRef = _referenceConverter.GetContentLink(variationCode);
            if (variationContentRef.IsEmpty() || variationContentRef.ID == 0)
            {
                return null;
            }
            return variationContentRef;
        }

        /// <summary>
        /// Follows the same null rule as GetVariationContentReference, so GetContentReferences can
        /// test both the same way.
        /// </summary>
        private ContentReference GetProductContentReference(long recordId)
        {
            var productCode = _productCodeResolver.ResolveCode(recordId);

            var productContentRef = _referenceConverter.GetContentLink(productCode);
            if (productContentRef.IsEmpty() || productContentRef.ID == 0)
            {
                return null;
            }
            return productContentRef;
        }

        /// <summary>
        /// Builds a product-only entity with a null variation; returns null when the record's
        /// product code is not in the map, which sends the caller on to the variation path.
        /// </summary>
        private TransformedItem<ProductDeletionDto,EntityToDelete<TProduct, TVariant>> GetTransformedItemForProduct(ProductDeletionDto deletion, IDictionary<string, TProduct> productsMap)
        {
            var productCode = _productCodeResolver.ResolveCode(deletion.RecordId);
            var product = productsMap.GetValueOrDefault(productCode);
            if (product == null)
            {
                return null;
            }

            return new TransformedItem<ProductDeletionDto, EntityToDelete<TProduct, TVariant>>(deletion,
                new EntityToDelete<TProduct, TVariant>(new List<TProduct> {product}, null));

        }

        /// <summary>
        /// Returns null only when the variation code is not loaded; otherwise it always yields an
        /// entity for the variation, with an empty product list when no entry applies.
        /// </summary>
        private TransformedItem<ProductDeletionDto,EntityToDelete<TProduct, TVariant>> GetTransformedItemForVariation(ProductDeletionDto deletion, IDictionary<string, TVariant> variationContent, IEnumerable<KeyValuePair<int, List<ContentReference>>> productsToDelete, Dictionary<string, TProduct> productsMap)
        {
            var variationCode = _variationCodeResolver.ResolveCode(deletion.RecordId);
            var variation = variationContent.GetValueOrDefault(variationCode);
            if (variation == null)
            {
                return null;
            }
            // Picks the first entry whose Source list holds a reference with the same ID as the
            // variation's ParentLink; with no match this is the default pair, whose Value is null.
            var productContentReferences = productsToDelete.FirstOrDefault(x => x.Value.Any(c => c.ID == variation.ParentLink.ID));
            
            // Map keys are compared with the ReferenceAsString of each reference in the entry; the
            // Where and Select are lazy and run only when the sequence is enumerated.
            var productsForDeletion =
                productContentReferences.Value == null
                    ? new List<TProduct>()
                    : productsMap            
                        .Where(x => productContentReferences.Value.Any(c => x.Key == c.ReferenceAsString))
                        .Select(x => x.Value);

           

            return new TransformedItem<ProductDeletionDto, EntityToDelete<TProduct, TVariant>>(deletion,
                new EntityToDelete<TProduct, TVariant>(
                    productsForDeletion, variation));

        }

        /// <summary>
        /// Groups the links by Source, then removes each chunk variation's reference from every
        /// group's Target list. A group emptied this way is recorded under the ID of the variation
        /// that removed its last Target, with the Source as the value. Example: groups S1:[10,11]
        /// and S2:[11,12], with variations 10 and 11 in the chunk, give {11:[S1]}; S2 still holds
        /// 12 and is left out.
        /// </summary>
        private Dictionary<int, List<ContentReference>> ProductsToDelete(Dictionary<string, TVariant> variations)
        {
            var relationsOld = GetProductVariationLinks(variations);
            var relationsForVariations = new Dictionary<ContentReference, List<ContentReference>>();
            foreach (var relation in relationsOld)
            {
                // Collects every Target that shares a Source into one list, creating the list on
                // the Source's first link.
                var contentReferences = relationsForVariations.GetValueOrDefault(relation.Source);
                if (contentReferences != null)
                {
                    contentReferences.Add(relation.Target);
                }
                else
                {
                    relationsForVariations.Add(relation.Source, new List<ContentReference> {relation.Target});
                }
            }

            var relationsPerOldProduct = new Dictionary<int, List<ContentReference>>();
            
            // Mutating the lists held in relationsForVariations is allowed here because no keys
            // are added to or removed from the dictionary during the loop.
            foreach (var contentReference in variations.Select(x => x.Value.ContentLink).ToList())
            {
                foreach (var relation in relationsForVariations)
                {
                    var others = relation.Value;
                    // True when the group holds a Target with this variation's ID; only the first
                    // such Target is removed.
                    if (!others.All(x => x.ID != contentReference.ID))
                    {
                        var other = relation.Value.First(x => x.ID == contentReference.ID);
                        relation.Value.Remove(other);
                        if (!relation.Value.Any())
                        {
                            // A missing key gives the default pair, whose Key is 0, so Key 0 is
                            // taken to mean no entry exists yet.
                            var existingEntry = relationsPerOldProduct.FirstOrDefault(x => x.Key == other.ID);
                            if (existingEntry.Key==0)
                            {
                                relationsPerOldProduct.Add(other.ID, new List<ContentReference> { relation.Key });
                            }
                            else
                            {
                                existingEntry.Value.Add(relation.Key);
                            }
                        }
                    }
                }
            }
            return relationsPerOldProduct;
        }
    }
}
