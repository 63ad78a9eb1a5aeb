/*
 * Turns incoming product kit DTOs into bundle content ready to save. Transform first resolves the
 * first catalog under the catalog root and a language selector for the import language. It keeps
 * both in fields, along with the profiling item, and the chunk and item steps read those fields
 * later. The input is then split into chunks. For each chunk, the bundles that already exist are
 * loaded in one repository call and keyed by code, and each DTO is converted by
 * TransformProductKit against that dictionary. Because the shared fields are overwritten on every
 * Transform call, one call's results should be fully enumerated before the next call starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;

namespace Prinerio.Storefront.Connector.Catalog
{
    public partial class ProductKitTransformer<TProductKit> : ITransformer<ProductKitDto, ProductKitToSave<TProductKit>> where TProductKit : BundleContent, IBundleConfiguration
    {
        /// <summary>
        /// This is the number of DTOs per existing-content lookup. For example, 250 kits give
        /// chunks of 100, 100 and 50, so GetItems is called three times.
        /// </summary>
        private const int ChunkSize = 100;

        private readonly ReferenceConverter _referenceConverter;
        private readonly IContentRepository _contentRepository;
        private readonly IProductKitCodeResolver _productKitResolver;
        private readonly IVariationCodeResolver _variationResolver;
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly ILinksRepository _linksRepository;
        /// <summary>
        /// Set in Transform and read by the rest of the class, which relies on Transform having run
        /// first.
        /// </summary>
        private CatalogContent _catalog;
        private ILanguageSelector _languageSelector;

        /// <summary>
        /// Kept in a field because chunks are transformed lazily, after Transform has returned.
        /// </summary>
        IRuntimeProfilingItem _profilingItem;

        public ProductKitTransformer(ReferenceConverter referenceConverter, IContentRepository contentRepository, IProductKitCodeResolver productKitResolver, IVariationCodeResolver variationResolver, IProductCodeResolver productCodeResolver, LanguageSelectorFactory languageSelectorFactory, ILinksRepository linksRepository)
        {
            if (referenceConverter == null)
            {
                throw new ArgumentNullException("referenceConverter");
            }
            if (contentRepository == null)
            {
                throw new ArgumentNullException("contentRepository");
            }
            if (productKitResolver == null)
            {
                throw new ArgumentNullException("productKitResolver");
            }
            if (variationResolver == null)
            {
                throw new ArgumentNullException("variationResolver");
            }
            if (productCodeResolver == null)
            {
                throw new ArgumentNullException("productCodeResolver");
            }
            if (languageSelectorFactory == null)
            {
                throw new ArgumentNullException("languageSelectorFactory");
            }
            if (linksRepository == null)
            {
                throw new ArgumentNullException("linksRepository");
            }

            _referenceConverter = referenceConverter;
            _contentRepository = contentRepository;
            _productKitResolver = productKitResolver;
            _variationResolver = variationResolver;
            _productCodeResolver = productCodeResolver;
            _languageSelectorFactory = languageSelectorFactory;
            _linksRepository = linksRepository;
        }

        /// <summary>
        /// The Monitor block runs right away, when Transform is called. The chunk work runs only as
        /// the returned sequence is enumerated. First throws InvalidOperationException if the root
        /// has no catalog child in the selected language.
        /// </summary>
        public IEnumerable<TransformedItem<ProductKitDto, ProductKitToSave<TProductKit>>> Transform(ImportContext context, IEnumerable<ProductKitDto> items, IRuntimeProfilingItem profilingItem)
        {   
            _profilingItem = profilingItem;
            _profilingItem.Monitor(() =>
            {
                var rootLink = _referenceConverter.GetRootLink();
                _languageSelector = _languageSelectorFactory.Create(context.Language);
                _catalog = _contentRepository.GetChildren<CatalogContent>(rootLink, _languageSelector.Language).First();
            });

            return items.ToChunks(ChunkSize).SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<ProductKitDto, ProductKitToSave<TProductKit>>> TransformChunk(IReadOnlyCollection<ProductKitDto> productKits)
        {
            var existingProductKits = _profilingItem.Monitor(() =>
            { 
                // Each RecordId is mapped to a kit code and then to a content link. Codes with no
                // catalog entry give empty links, which are dropped. Distinct keeps duplicate
                // records from loading the same bundle twice.
                var productKitContentLinks = productKits
                 .Select(product => _productKitResolver.ResolveCode(product.RecordId))
                 .Select(code => _referenceConverter.GetContentLink(code))
                 .Where(link => !link.IsEmpty())
                 .Distinct();

                // Cast requires every loaded entry to be a TProductKit. The dictionary ignores
                // case, so a code that differs only in letter case still finds the existing
                // bundle.
                return _contentRepository.GetItems(productKitContentLinks, _languageSelector.Language)
                    .Cast<TProductKit>()
                    .ToDictionary(entry => entry.Code, StringComparer.OrdinalIgnoreCase);
            }); 

            // Each kit is transformed lazily as its own profiling step, against the dictionary
            // built for its chunk.
            return productKits.Select(productKit => _profilingItem.MonitorStep(() => TransformProductKit(productKit, existingProductKits)));
        }

        /// <summary>
        /// Treats the record as a variation first. If that code gives an empty link or one with ID
        /// 0, the record's product code is resolved instead, and its link is returned even when
        /// that one is empty too.
        /// </summary>
        private ContentReference GetContentReference(long recordId)
        {
            var code = _variationResolver.ResolveCode(recordId);
            var contentReference = _referenceConverter.GetContentLink(code);
            if (!contentReference.IsEmpty() && contentReference.ID != 0)
            {
                return contentReference;
            }

            code = _productCodeResolver.ResolveCode(recordId);
            return _referenceConverter.GetContentLink(code);
        }
    }
}
