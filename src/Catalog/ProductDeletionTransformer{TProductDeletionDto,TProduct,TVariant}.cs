/*
 * Turns product-deletion records into the catalog entries to remove, in chunks. Transform stores
 * the profiling item and a language selector in fields, then splits the input into chunks that
 * TransformChunk processes lazily as the caller enumerates. For each chunk, every record id is
 * resolved both as a product code and as a variation code, and the matching content is loaded. A
 * product whose variations are all being deleted in the same chunk is added for deletion too. Each
 * record then becomes at most one EntityToDelete, with a product match tried first.
 */
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductDeletionTransformer<TProductDeletionDto, TProduct, TVariant> : ITransformer<TProductDeletionDto, EntityToDelete<TProduct, TVariant>>
        where TProductDeletionDto : IProductDeletionDto
        where TProduct : ProductContent
        where TVariant : VariationContent
    {
        private readonly IContentRepository _contentRepository;
        private readonly ReferenceConverter _referenceConverter;
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly IVariationCodeResolver _variationCodeResolver;
        private readonly IRelationRepository _relationRepository;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly IPipelineSettings _pipelineSettings;
        /// <summary>
        /// A positive override takes precedence over the pipeline's PagingSize setting; the default
        /// of 0 falls back to the setting.
        /// </summary>
        protected virtual int PagingSize { get; }
        /// <summary>
        /// These two fields are set by Transform and read by every chunk, so they must be assigned
        /// before the chunk sequence is enumerated.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;
        private LanguageSelector _languageSelector;

        public ProductDeletionTransformer(IContentRepository contentRepository, ReferenceConverter referenceConverter, IProductCodeResolver productCodeResolver, IVariationCodeResolver variationCodeResolver, IRelationRepository relationRepository, LanguageSelectorFactory languageSelectorFactory, IPipelineSettings pipelineSettings)
        {
            _contentRepository = contentRepository ?? throw new System.ArgumentNullException(nameof(contentRepository));
            _referenceConverter = referenceConverter ?? throw new System.ArgumentNullException(nameof(referenceConverter));
            _productCodeResolver = productCodeResolver ?? throw new System.ArgumentNullException(nameof(productCodeResolver));
            _variationCodeResolver = variationCodeResolver ?? throw new System.ArgumentNullException(nameof(variationCodeResolver));
            _relationRepository = relationRepository ?? throw new System.ArgumentNullException(nameof(relationRepository));
            _languageSelectorFactory = languageSelectorFactory ?? throw new System.ArgumentNullException(nameof(languageSelectorFactory));
            _pipelineSettings = pipelineSettings ?? throw new System.ArgumentNullException(nameof(pipelineSettings));
        }

        public IEnumerable<TransformedItem<TProductDeletionDto, EntityToDelete<TProduct, TVariant>>> Transform(ImportContext context, IEnumerable<TProductDeletionDto> items, IRuntimeProfilingItem profilingItem)
        {
            if (items == null)
            {
                throw new System.ArgumentNullException(nameof(items));
            }

            _profilingItem = profilingItem;
            _languageSelector = _languageSelectorFactory.Create(context.Language);
            // With PagingSize left at 0 and a pipeline setting of 100, ToChunks receives 100.
            var pagingSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;
            // SelectMany is lazy, so no content is loaded until the returned sequence is
            // enumerated.
            return items
                  .ToChunks(pagingSize)
                  .SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TProductDeletionDto, EntityToDelete<TProduct, TVariant>>> TransformChunk(IReadOnlyCollection<TProductDeletionDto> deletions)
        {
            // Product and variation links are loaded together in one call, then split by type
            // below.
            var contentReferences = _profilingItem.Monitor(() => GetContentReferences(deletions));
            var contents = _profilingItem.Monitor(() => _contentRepository.GetItems(contentReferences, _languageSelector.Language).ToArray());
            var products = contents.OfType<TProduct>().ToArray();
            var variations = contents.OfType<TVariant>().ToArray();

            var productsToDeleteBasedOnVariations = _profilingItem.Monitor(() => ProductsToDeleteBasedOnVariations(variations));
            // Parents found through variations are merged with directly requested products, so one
            // product can appear twice. Distinct on Code runs before ToDictionary, which throws on
            // a duplicate key.
            products = products.Concat(LoadAllProducts(productsToDeleteBasedOnVariations)).ToArray();
            var productsByCode = products.Distinct(x => x.Code).ToDictionary(x => x.Code);
            var variationsByCode = variations.Distinct(x => x.Code).ToDictionary(x => x.Code);

            // A record whose id resolves to a loaded product yields a product-only item. Otherwise
            // a loaded variation yields a variation item. A record matching neither yields
            // nothing, so the output can be shorter than the chunk.
            foreach (var deletion in deletions)
            {
                var transformedItem = GetTransformedItemForProduct(deletion, productsByCode);
                if (transformedItem != null)
                {
                    yield return transformedItem;
                    continue;
                }

                transformedItem = GetTransformedItemForVariation(deletion, variationsByCode, productsToDeleteBasedOnVariations, productsByCode);
                if (transformedItem != null)
                {
                    yield return transformedItem;
                }
            }
        }

        private IEnumerable<TProduct> LoadAllProducts(Dictionary<ContentReference, List<ContentReference>> productsToDeleteBasedOnVariations)
        {
            var productContentReferences = productsToDeleteBasedOnVariations.SelectMany(x => x.Value);
            return _contentRepository.GetItems(productContentReferences, _languageSelector.Language).OfType<TProduct>();
        }

        private List<ContentReference> GetContentReferences(IEnumerable<TProductDeletionDto> deletions)
        {
            var allContentReferences = new List<ContentReference>();
            // Each record id is tried as both a product code and a variation code, so one record
            // can add up to two links.
            foreach (var recordId in deletions.Select(x => x.RecordId))
            {
                ResolveContentReferences(allContentReferences, _productCodeResolver.ResolveCode(recordId));
                ResolveContentReferences(allContentReferences, _variationCodeResolver.ResolveCode(recordId));
            }

            return allContentReferences;
        }

        private void ResolveContentReferences(ICollection<ContentReference> contentReferences, string code)
        {
            var contentLink = _referenceConverter.GetContentLink(code);
            // A code with no catalog entry gives a null or empty link and is skipped rather than
            // added.
            if (ContentReference.IsNullOrEmpty(contentLink))
            {
                return;
            }
            contentReferences.Add(contentLink);
        }

        private TransformedItem<TProductDeletionDto, EntityToDelete<TProduct, TVariant>> GetTransformedItemForProduct(TProductDeletionDto deletion, IDictionary<string, TProduct> productsByCode)
        {
            var productCode = _productCodeResolver.ResolveCode(deletion.RecordId);
            var product = productsByCode.GetValueOrDefault(productCode);
            if (product == null)
            {
                return null;
            }

            return new TransformedItem<TProductDeletionDto, EntityToDelete<TProduct, TVariant>>(deletion, new EntityToDelete<TProduct, TVariant>(new List<TProduct> { product }, default(TVariant)));
        }

        private TransformedItem<TProductDeletionDto, EntityToDelete<TProduct, TVariant>> GetTransformedItemForVariation(TProductDeletionDto deletion, IDictionary<string, TVariant> variationsByCode, Dictionary<ContentReference, List<ContentReference>> productsToDelete, IDictionary<string, TProduct> productsByCode)
        {
            var variationCode = _variationCodeResolver.ResolveCode(deletion.RecordId);
            var variation = variationsByCode.GetValueOrDefault(variationCode);
            if (variation == null)
            {
                return null;
            }
            // Keys are matched with CompareToIgnoreWorkID, so links that differ only in work id
            // still match. A variation with no key gets an empty product list.
            var productContentReferences = productsToDelete.FirstOrDefault(x => x.Key.CompareToIgnoreWorkID(variation.ContentLink)).Value;
            // The non-empty branch is a deferred query over productsByCode, evaluated when the
            // writer walks Products.
            var matchingProducts = productContentReferences == null
                ? new List<TProduct>()
                : productsByCode
                    .Where(x => productContentReferences.Any(y => y.CompareToIgnoreWorkID(x.Value.ContentLink)))
                    .Select(x => x.Value);
            // A variation item is returned even with no products, so the variation itself is still
            // deleted.
            return new TransformedItem<TProductDeletionDto, EntityToDelete<TProduct, TVariant>>(deletion, new EntityToDelete<TProduct, TVariant>(matchingProducts, variation));
        }

        private Dictionary<ContentReference, List<ContentReference>> ProductsToDeleteBasedOnVariations(IReadOnlyCollection<TVariant> variations)
        {
            var equalityComparer = new ContentReferenceEqualityComparer();
            var productsToDelete = new Dictionary<ContentReference, List<ContentReference>>();
            // Collects the ProductVariation relations of every parent of the chunk's variations,
            // including sibling variations that are not being deleted.
            var allRelations = GetAllRelationsIncludingSiblingRelationsFromVariations(variations).ToArray();
            var groupedByParent = allRelations.GroupBy(relation => relation.Parent);
            var variationContentReferences = variations.Select(variation => variation.ContentLink);

            foreach (var relatedItems in groupedByParent)
            {
                // A parent qualifies only if every one of its variation children is in this chunk;
                // one remaining child keeps the product.
                bool allAreVariants = relatedItems.All(relation => variationContentReferences.Contains(relation.Child, equalityComparer));
                if (!allAreVariants)
                {
                    continue;
                }
                // The product is keyed under the group's last child only, so just that variation's
                // record carries it. Example: product P with V1 and V2, both deleted in the chunk,
                // maps V2 to P, and V1's item lists no product. If only V1 were deleted, P would
                // stay.
                var variationId = relatedItems.Last().Child;
                var productId = relatedItems.Key;
                productsToDelete.AddOrInsert(variationId, productId);
            }

            return productsToDelete;
        }

        private IEnumerable<Relation> GetAllRelationsIncludingSiblingRelationsFromVariations(IEnumerable<TVariant> variations)
        {
            // Distinct keeps a parent shared by several chunk variations from having its children
            // fetched more than once.
            var products = variations.SelectMany(variation => _relationRepository.GetParents<ProductVariation>(variation.ContentLink)).Select(relation => relation.Parent).Distinct();
            return products.SelectMany(product => _relationRepository.GetChildren<ProductVariation>(product));
        }
    }
}
