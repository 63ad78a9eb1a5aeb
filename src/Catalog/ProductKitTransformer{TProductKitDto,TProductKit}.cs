/*
 * Turns incoming product kit records into bundle content ready to save, reusing a bundle whenever
 * its code already exists in the catalog. Transform first sets per-run state, the language
 * selector and the target catalog, and then splits the records into batches. Each batch loads its
 * existing bundles in one repository call, and TransformProductKit then maps each record. Bundle
 * options come from GetProductKitOptions, which resolves every referenced record ID to a
 * variation, or failing that to a product, and pairs it with its group name. The output is lazy,
 * so the work for each record happens only as the caller enumerates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Catalog
{
    /// <summary>
    /// The constraints let the same code serve any bundle content type that also implements
    /// IBundleConfiguration, fed by any IProductKitDto source.
    /// </summary>
    public class ProductKitTransformer<TProductKitDto, TProductKit> : ITransformer<TProductKitDto, ProductKitToSave<TProductKit>> where TProductKitDto : IProductKitDto where TProductKit : BundleContent, IBundleConfiguration
    {
        private readonly ReferenceConverter _referenceConverter;
        private readonly IContentRepository _contentRepository;
        private readonly IProductKitCodeResolver _productKitResolver;
        private readonly IVariationCodeResolver _variationResolver;
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly ICategoryCodeResolver _categoryCodeResolver;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly IRelationRepository _relationRepository;
        private readonly IPipelineSettings _pipelineSettings;
        private readonly ILanguageInformation _languageInformation;
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly ICatalogCodeResolver _catalogCodeResolver;

        /// <summary>
        /// Per-run state that Transform assigns and the batch and per-record methods read. Each
        /// Transform call overwrites it, so enumerating an earlier result after a later call uses
        /// the later catalog and language.
        /// </summary>
        private CatalogContent _catalog;
        private ILanguageSelector _languageSelector;
        private IRuntimeProfilingItem _profilingItem;

        public ProductKitTransformer(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            IProductKitCodeResolver productKitResolver,
            IVariationCodeResolver variationResolver,
            IProductCodeResolver productCodeResolver,
            ICategoryCodeResolver categoryCodeResolver,
            LanguageSelectorFactory languageSelectorFactory,
            IRelationRepository relationRepository,
            IPipelineSettings pipelineSettings,
            ILanguageInformation languageInformation,
            IChannelConfiguration channelConfiguration,
            ICatalogCodeResolver catalogCodeResolver)
        {
            // Every dependency is required. The first null argument found throws
            // ArgumentNullException with that parameter's name.
            if (referenceConverter == null)
            {
                throw new ArgumentNullException(nameof(referenceConverter));
            }

            if (contentRepository == null)
            {
                throw new ArgumentNullException(nameof(contentRepository));
            }

            if (productKitResolver == null)
            {
                throw new ArgumentNullException(nameof(productKitResolver));
            }

            if (variationResolver == null)
            {
                throw new ArgumentNullException(nameof(variationResolver));
            }

            if (productCodeResolver == null)
            {
                throw new ArgumentNullException(nameof(productCodeResolver));
            }

            if (categoryCodeResolver == null)
            {
                throw new ArgumentNullException(nameof(categoryCodeResolver));
            }

            if (languageSelectorFactory == null)
            {
                throw new ArgumentNullException(nameof(languageSelectorFactory));
            }

            if (relationRepository == null)
            {
                throw new ArgumentNullException(nameof(relationRepository));
            }

            if (pipelineSettings == null)
            {
                throw new ArgumentNullException(nameof(pipelineSettings));
            }

            if (languageInformation == null)
            {
                throw new ArgumentNullException(nameof(languageInformation));
            }

            if (channelConfiguration == null)
            {
                throw new ArgumentNullException(nameof(channelConfiguration));
            }

            if (catalogCodeResolver == null)
            {
                throw new ArgumentNullException(nameof(catalogCodeResolver));
            }

            _referenceConverter = referenceConverter;
            _contentRepository = contentRepository;
            _productKitResolver = productKitResolver;
            _variationResolver = variationResolver;
            _productCodeResolver = productCodeResolver;
            _categoryCodeResolver = categoryCodeResolver;
            _languageSelectorFactory = languageSelectorFactory;
            _relationRepository = relationRepository;
            _pipelineSettings = pipelineSettings;
            _languageInformation = languageInformation;
            _channelConfiguration = channelConfiguration;
            _catalogCodeResolver = catalogCodeResolver;
        }

        /// <summary>
        /// Batch size for subclasses to override. At zero or below, which is the value unless a
        /// subclass overrides the getter, Transform uses the pipeline setting instead.
        /// </summary>
        protected virtual int PagingSize { get; private set; }

        public IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> Transform(ImportContext context, IEnumerable<TProductKitDto> items, IRuntimeProfilingItem profilingItem)
        {
            _profilingItem = profilingItem;

            // This setup runs eagerly, before any record is enumerated, because TransformChunk and
            // TransformProductKit read _languageSelector and _catalog.
            _profilingItem.Monitor(() =>
            {
                var catalogContentLink = _referenceConverter.GetRootLink();
                _languageSelector = _languageSelectorFactory.Create(context.Language);
                // The catalog is the child of the root whose Name equals, case-sensitively, the
                // code resolved from the channel's store ID. First throws
                // InvalidOperationException when nothing matches, so a missing catalog fails the
                // whole run here.
                _catalog = _contentRepository.GetChildren<CatalogContent>(catalogContentLink, _languageSelector.Language)
                    .First(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.StoreId)));
            });

            var pagingSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;

            return items
                .ToChunks(pagingSize)
                .SelectMany(x => TransformChunk(x, context));
        }

        private IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> TransformChunk(IReadOnlyCollection<TProductKitDto> productKits, ImportContext context)
        {
            // Loads every bundle this batch already has in one GetItems call. Codes without a
            // content link are dropped, so new kits are simply absent from the dictionary.
            // Distinct keeps two records with the same code from producing a duplicate key. The
            // cast throws if content under a code is not TProductKit.
            var existingProductKits = _profilingItem.Monitor(() =>
            {
                var contentReferences = productKits
                    .Select(product => _productKitResolver.ResolveCode(product.RecordId))
                    .Select(code => _referenceConverter.GetContentLink(code))
                    .Where(link => !link.IsEmpty())
                    .Distinct();

                return _contentRepository
                    .GetItems(contentReferences, _languageSelector.Language)
                    .Cast<TProductKit>()
                    .ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase);
            });

            // Lazy: each record is transformed inside its own profiling step, and only when the
            // result is enumerated.
            return productKits.Select(productKit => _profilingItem.MonitorStep(() => TransformProductKit(productKit, existingProductKits, context)));
        }

        private TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>> TransformProductKit(TProductKitDto sourceProductKit, IDictionary<string, TProductKit> existingProductKits, ImportContext context)
        {
            var productKitCode = _productKitResolver.ResolveCode(sourceProductKit.RecordId);

            // The dictionary's OrdinalIgnoreCase comparer lets a resolved code "KIT-1" find a
            // stored bundle coded "kit-1".
            var productKit = existingProductKits.GetValueOrDefault(productKitCode);

            if (productKit != null)
            {
                // Loaded content is read-only, so an existing kit is edited through a writable
                // clone.
                productKit = (TProductKit)productKit.CreateWritableClone();
            }
            else
            {
                // A new kit is created under the selected catalog in the import language and given
                // the resolved code.
                productKit = _contentRepository.GetDefault<TProductKit>(_catalog.ContentLink, _languageSelector.Language);
                productKit.Code = productKitCode;
            }

            // The name is overwritten only when it is empty or when the import runs in the default
            // language. An import in any other language keeps a name that is already set.
            if (string.IsNullOrEmpty(productKit.Name) || context.Language.Equals(_languageInformation.DefaultLanguage))
            {
                productKit.Name = sourceProductKit.ProductKitName;
            }

            // Options are rebuilt from the source groups every time; the bundle's existing entries
            // are not read here.
            var productKitOptions = GetProductKitOptions(productKit, sourceProductKit.ProductKitGroups);
            var target = new ProductKitToSave<TProductKit>(productKit, productKitOptions);

            return new TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>(sourceProductKit, target);
        }

        private IReadOnlyCollection<BundleEntry> GetProductKitOptions(TProductKit bundle, IReadOnlyCollection<IProductKitGroup> productKitGroups)
        {
            // Each distinct record ID across all groups is resolved once. Distinct also stops
            // ToDictionary from throwing when the same ID appears in two groups.
            var recordIdToContentReference = productKitGroups
                .SelectMany(productKitGroup => productKitGroup.RecordIds)
                .Distinct()
                .ToDictionary(recordId => recordId, GetContentReference);

            // One batched load for every referenced entry rather than one call per option.
            var entries = _contentRepository.GetItems(recordIdToContentReference.Select(x => x.Value), _languageSelector.Language)
                .Cast<EntryContentBase>()
                .ToList();

            var entriesAsProductKitOptions = new List<BundleEntry>();

            // The output keeps group order and then record order. An ID listed in two groups
            // yields two BundleEntry values with different group names.
            foreach (var optionGroup in productKitGroups)
            {
                foreach (var recordId in optionGroup.RecordIds)
                {
                    var contentReference = recordIdToContentReference[recordId];

                    // Links are compared ignoring the work ID, so a versioned link from the
                    // repository still matches the resolved reference.
                    var foundEntry = entries.FirstOrDefault(x => x.ContentLink.CompareToIgnoreWorkID(contentReference));

                    // A record with no loaded entry, including one known as neither a variation
                    // nor a product, throws InvalidOperationException naming the record and the
                    // bundle code. This stops enumeration of the remaining records.
                    if (foundEntry == null)
                    {
                        throw new InvalidOperationException(
                            $"Variation {recordId} was missing when we tried to link it to Product Bundle {bundle.Code}");
                    }

                    // Child is the found entry's own link; Parent is not set in this method.
                    entriesAsProductKitOptions.Add(new BundleEntry
                    {
                        GroupName = optionGroup.GroupName,
                        Child = foundEntry.ContentLink
                    });
                }
            }

            return entriesAsProductKitOptions;
        }

        private ContentReference GetContentReference(string recordId)
        {
            var code = _variationResolver.ResolveCode(recordId);

            // Variation codes take priority, so a record ID that is known both as a variation and
            // as a product links the variation.
            ContentReference contentReference = _referenceConverter.GetContentLink(code);

            // Return the variation if we found it, otherwise try with the product
            if (!contentReference.IsEmpty() && contentReference.ID != 0)
            {
                return contentReference;
            }

            code = _productCodeResolver.ResolveCode(recordId);

            // The product lookup result is returned as it is, whether or not it is empty.
            return _referenceConverter.GetContentLink(code);
        }

        private IReadOnlyCollection<string> GetCategories(ICollection<string> categories)
        {
            // Maps each category ID to its code, eagerly, into an array; a null collection throws.
            return categories.Select(id => _categoryCodeResolver.ResolveCode(id)).ToArray();
        }
    }
}
