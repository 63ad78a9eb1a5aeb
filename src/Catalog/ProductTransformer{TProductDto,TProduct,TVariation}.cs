/*
 * Turns incoming product DTOs into product and variation content, ready to save. Transform
 * resolves the store catalog and language, then returns a lazy sequence that processes products in
 * chunks. Each chunk loads its existing products with one repository call. Each product then loads
 * its existing variations with another call. Existing content is cloned to a writable copy, and
 * missing content is created under the catalog. Names are overwritten only when empty or when
 * importing the default language. Nothing is saved here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductTransformer<TProductDto, TProduct, TVariation> : ITransformer<TProductDto, ProductToSave<TProduct, TVariation>>
        where TProductDto : IProductDto
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        private readonly ReferenceConverter _referenceConverter;
        private readonly IContentRepository _contentRepository;
        private readonly IProductCodeResolver _productResolver;
        private readonly IVariationCodeResolver _variationResolver;

        private readonly ICategoryCodeResolver _categoryCodeResolver;

        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly IPipelineSettings _pipelineSettings;
        private readonly ILanguageInformation _languageInformation;
        private readonly IVariationNameFormatter _variationNameFormatter;
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly ICatalogCodeResolver _catalogCodeResolver;

        /// <summary>
        /// These three fields are set by Transform and read later while chunks are enumerated. A
        /// second Transform call before the first result is consumed would replace them.
        /// </summary>
        private CatalogContent _catalog;
        private ILanguageSelector _languageSelector;
        private IRuntimeProfilingItem _profilingItem;

        public ProductTransformer(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            IProductCodeResolver productResolver,
            IVariationCodeResolver variationResolver,
            ICategoryCodeResolver categoryCodeResolver,
            LanguageSelectorFactory languageSelectorFactory,
            IPipelineSettings pipelineSettings,
            ILanguageInformation languageInformation,
            IVariationNameFormatter variationNameFormatter,
            IChannelConfiguration channelConfiguration,
            ICatalogCodeResolver catalogCodeResolver)
        {
            this._referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
            this._contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            this._productResolver = productResolver ?? throw new ArgumentNullException(nameof(productResolver));
            this._variationResolver = variationResolver ?? throw new ArgumentNullException(nameof(variationResolver));
            this._categoryCodeResolver = categoryCodeResolver ?? throw new ArgumentNullException(nameof(categoryCodeResolver));
            this._languageSelectorFactory = languageSelectorFactory ?? throw new ArgumentNullException(nameof(languageSelectorFactory));
            this._pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            this._languageInformation = languageInformation ?? throw new ArgumentNullException(nameof(languageInformation));
            this._variationNameFormatter = variationNameFormatter ?? throw new ArgumentNullException(nameof(variationNameFormatter));
            this._channelConfiguration = channelConfiguration ?? throw new ArgumentNullException(nameof(channelConfiguration));
            this._catalogCodeResolver = catalogCodeResolver ?? throw new ArgumentNullException(nameof(catalogCodeResolver));
        }

        /// <summary>
        /// Has a private setter, so it stays 0 unless a subclass overrides it, and then the
        /// pipeline setting is used.
        /// </summary>
        protected virtual int PagingSize { get; private set; }

        public IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> Transform(ImportContext context, IEnumerable<TProductDto> items, IRuntimeProfilingItem profilingItem)
        {
            this._profilingItem = profilingItem;

            // Runs immediately, because Transform is not an iterator. Only the chunk work below is
            // deferred.
            this._profilingItem.Monitor(() =>
            {
                var rootLink = this._referenceConverter.GetRootLink();
                this._languageSelector = this._languageSelectorFactory.Create(context.Language);

                // First throws InvalidOperationException when no catalog's Name equals the
                // resolved store catalog code. Unlike CategoryTreeWriter, the lookup uses the
                // import context's language.
                this._catalog = this._contentRepository.GetChildren<CatalogContent>(rootLink, this._languageSelector.Language)
                    .First(x => x.Name.Equals(this._catalogCodeResolver.ResolveCode(this._channelConfiguration.StoreId)));
            });

            // Example: if PagingSize is 0 and the pipeline setting is 100, then 250 DTOs are split
            // into chunks of 100, 100 and 50.
            var pagingSize = this.PagingSize > 0 ? this.PagingSize : this._pipelineSettings.PagingSize;

            // Lazy: no chunk is loaded or transformed until the caller enumerates the result.
            return items.ToChunks(pagingSize).SelectMany(x => this.TransformChunk(x, context));
        }

        private IEnumerable<TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>> TransformChunk(IReadOnlyCollection<TProductDto> products, ImportContext context)
        {
            // Eagerly load all the products that already exist.
            var existingProducts = this._profilingItem.Monitor(() =>
            {
                // Maps each DTO to its product code and then to a content link. It drops links
                // that are not found and removes duplicates, so each existing product is requested
                // once.
                var productLinks = products
                    .Select(product =>
                    {
                        var code = this._productResolver.ResolveCode(product.RecordId);
                        return this._referenceConverter.GetContentLink(code);
                    })
                    .Where(link => !link.IsEmpty())
                    .Distinct();

                // One GetItems call per chunk. Cast throws if a loaded item is not a TProduct, and
                // codes differing only in case make ToDictionary throw.
                return this._contentRepository.GetItems(productLinks, this._languageSelector.Language)
                    .Cast<TProduct>()
                    .ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase);
            });

            // Also deferred: each product is transformed, and timed as a step, only when this
            // sequence is enumerated.
            return products.Select(product => this._profilingItem.MonitorStep(() => this.TransformProduct(product, existingProducts, context)));
        }

        private IReadOnlyCollection<TVariation> GetVariations(TProductDto sourceProduct, ICollection<IVariationDto> variations, ImportContext context)
        {
            // eagerly load all existing variations for this batch of variants
            var existingVariationLinks = variations.Select(variant =>
                {
                    var code = this._variationResolver.ResolveCode(variant.DistinctProductVariantId);
                    return this._referenceConverter.GetContentLink(code);
                })
                .Where(link => !link.IsEmpty())
                .Distinct();

            var existingVariations = this._contentRepository.GetItems(existingVariationLinks, this._languageSelector.Language)
                .Cast<TVariation>()
                .ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase);

            // ToArray builds every variation now, so ProductToSave holds fixed instances that
            // later steps can change in place.
            return variations
                .Select(variation => this.TransformVariation(sourceProduct, variation, existingVariations, context))
                .ToArray();
        }

        private TVariation TransformVariation(TProductDto sourceProduct, IVariationDto sourceVariation, IDictionary<string, TVariation> existingVariations, ImportContext context)
        {
            var code = this._variationResolver.ResolveCode(sourceVariation.DistinctProductVariantId);
            var result = existingVariations.GetValueOrDefault(code);
            if (result != null)
            {
                // Loaded content is read-only, so a writable clone is changed instead.
                result = (TVariation)result.CreateWritableClone();
            }
            else
            {
                // A new variation is created under the catalog in the import language with its
                // resolved code. It has no name until the check below.
                result = this._contentRepository.GetDefault<TVariation>(this._catalog.ContentLink, this._languageSelector.Language);
                result.Code = code;
            }

            // Example: if the default language is "en" and "de" is imported for a variation
            // already named, the name is kept. A new variation has an empty name and is always
            // named.
            if (string.IsNullOrEmpty(result.Name) || context.Language.Equals(this._languageInformation.DefaultLanguage))
            {
                result.Name = this._variationNameFormatter.FormatVariationName(sourceVariation, sourceProduct);
            }

            return result;
        }

        private TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>> TransformProduct(TProductDto sourceProduct, IDictionary<string, TProduct> existingProducts, ImportContext context)
        {
            var code = this._productResolver.ResolveCode(sourceProduct.RecordId);
            var product = existingProducts.GetValueOrDefault(code);
            if (product != null)
            {
                // Writable clone, for the same reason as with variations.
                product = (TProduct)product.CreateWritableClone();
            }
            else
            {
                product = this._contentRepository.GetDefault<TProduct>(this._catalog.ContentLink, this._languageSelector.Language);
                product.Code = code;
            }

            // Same naming rule as variations, using the DTO's ProductName.
            if (string.IsNullOrEmpty(product.Name) || context.Language.Equals(this._languageInformation.DefaultLanguage))
            {
                product.Name = sourceProduct.ProductName;
            }

            // Variations are transformed together with their product, so each product makes its
            // own repository call for variations.
            var variations = this.GetVariations(sourceProduct, sourceProduct.Variations, context);

            var productToSave = new ProductToSave<TProduct, TVariation>(product, variations);

            return new TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>>(sourceProduct, productToSave);
        }
    }
}
