/*
 * Turns each store DTO into the catalog content it maps to. The catalogs directly under the
 * commerce root are loaded once per Transform call. A store whose resolved code matches a catalog
 * name, ignoring case, gets a writable clone of that catalog, and any other store gets a new
 * default catalog named with the code. The result then flows to the patcher and writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CatalogTransformer<TStoreDto, TCatalogContent> : ITransformer<TStoreDto, TCatalogContent>
        where TStoreDto : IStoreDto
        where TCatalogContent : CatalogContent
    {
        private readonly ReferenceConverter _referenceConverter;
        private readonly IContentRepository _contentRepository;
        private readonly ILanguageInformation _languageInformation;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly ICatalogCodeResolver _catalogCodeResolver;

        /// <summary>
        /// Set in Transform and read in TransformItem, so Transform must run first. It holds the
        /// default language for the latest call.
        /// </summary>
        private ILanguageSelector _languageSelector;

        public CatalogTransformer(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            ILanguageInformation languageInformation,
            LanguageSelectorFactory languageSelectorFactory,
            ICatalogCodeResolver catalogCodeResolver)
        {
            if (referenceConverter == null)
            {
                throw new ArgumentNullException(nameof(referenceConverter));
            }

            if (contentRepository == null)
            {
                throw new ArgumentNullException(nameof(contentRepository));
            }

            if (languageInformation == null)
            {
                throw new ArgumentNullException(nameof(languageInformation));
            }

            if (languageSelectorFactory == null)
            {
                throw new ArgumentNullException(nameof(languageSelectorFactory));
            }

            if (catalogCodeResolver == null)
            {
                throw new ArgumentNullException(nameof(catalogCodeResolver));
            }

            _referenceConverter = referenceConverter;
            _contentRepository = contentRepository;
            _languageInformation = languageInformation;
            _languageSelectorFactory = languageSelectorFactory;
            _catalogCodeResolver = catalogCodeResolver;
        }

        public IEnumerable<TransformedItem<TStoreDto, TCatalogContent>> Transform(ImportContext context, IEnumerable<TStoreDto> items, IRuntimeProfilingItem profilingItem)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // This Monitor runs right away, unlike the per-item work, so the selector and root
            // link are ready before any item is transformed.
            var rootLink = profilingItem.Monitor(() =>
            {
                _languageSelector = _languageSelectorFactory.Create(_languageInformation.DefaultLanguage);

                return _referenceConverter.GetRootLink();
            });

            // Names are matched ignoring case, so "Store1" finds a catalog named "STORE1". If two
            // root catalogs differ only by case, ToDictionary throws.
            var nodes = profilingItem.Monitor(() => _contentRepository
                .GetChildren<TCatalogContent>(rootLink, _languageSelector.Language)
                .ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase));

            // Items are transformed lazily, one per enumerated store.
            return items.Select(store => profilingItem.MonitorStep(() => TransformItem(nodes, store, rootLink)));
        }

        private TransformedItem<TStoreDto, TCatalogContent> TransformItem(IReadOnlyDictionary<string, TCatalogContent> nodes, TStoreDto store, ContentReference rootLink)
        {
            var code = _catalogCodeResolver.ResolveCode(store.RecordId);

            TCatalogContent catalog;

            // Content from the repository is read-only, so an existing catalog must be cloned
            // before the patcher can change it.
            if (nodes.TryGetValue(code, out catalog))
            {
                return TransformedItem.Create(store, (TCatalogContent)catalog.CreateWritableClone());
            }

            // A new catalog is created under the root in the default language. It is not saved
            // here. The writer saves it later.
            catalog = _contentRepository.GetDefault<TCatalogContent>(rootLink, _languageSelector.Language);
            catalog.Name = code;

            return TransformedItem.Create(store, catalog);
        }
    }
}
