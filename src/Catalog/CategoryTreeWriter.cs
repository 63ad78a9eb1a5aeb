/*
 * Saves a list of transformed category nodes into the commerce catalog and hands each transformed
 * item on unchanged. Write is an iterator: on first enumeration it runs Initialize to find the
 * store's catalog, then saves each item's categories in the order given. Each category is placed
 * under a parent saved earlier in the same item, or under the catalog root if there is none. An
 * existing node is moved in the repository. A new node only gets its ParentLink set before it is
 * published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Logging;
using EPiServer.Security;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryTreeWriter<TCategoryTreeDto, TCategory> : IWriter<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>
        where TCategoryTreeDto : ICategoryTreeDto
        where TCategory : NodeContent
    {
        private readonly ReferenceConverter _referenceConverter;
        private readonly IContentRepository _contentRepository;
        private readonly ILanguageInformation _languageInformation;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly ICatalogCodeResolver _catalogCodeResolver;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly ILogger _logger;

        /// <summary>
        /// Set by Initialize when Write starts enumerating and read by SetParent as the fallback
        /// parent; it is null until then.
        /// </summary>
        private CatalogContent _catalog;

        public CategoryTreeWriter(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            ILanguageInformation languageInformation,
            LanguageSelectorFactory languageSelectorFactory,
            IChannelConfiguration channelConfiguration,
            ICatalogCodeResolver catalogCodeResolver,
            IStorefrontLoggerFactory loggerFactory,
            ILogMessageBuilder logMessageBuilder)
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

            if (channelConfiguration == null)
            {
                throw new ArgumentNullException(nameof(channelConfiguration));
            }

            if (catalogCodeResolver == null)
            {
                throw new ArgumentNullException(nameof(catalogCodeResolver));
            }

            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            if (logMessageBuilder == null)
            {
                throw new ArgumentNullException(nameof(logMessageBuilder));
            }

            _referenceConverter = referenceConverter;
            _contentRepository = contentRepository;
            _languageInformation = languageInformation;
            _languageSelectorFactory = languageSelectorFactory;
            _channelConfiguration = channelConfiguration;
            _catalogCodeResolver = catalogCodeResolver;
            // The progress logger from the factory is the one used to log each saved node.
            _logger = loggerFactory.ProgressLogger;
            _logMessageBuilder = logMessageBuilder;
        }

        public IEnumerable<TransformedItem<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>> Write(
            ImportContext context,
            IEnumerable<TransformedItem<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>> transformedItems,
            IRuntimeProfilingItem profilingItem)
        {
            // Because Write uses yield, this check and everything below run only when the result
            // is first enumerated, not when Write is called.
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            // Runs once per enumeration, before any item, so _catalog is set before SetParent
            // reads it.
            profilingItem.Monitor(this.Initialize);

            foreach (var transformedItem in transformedItems)
            {
                var categories = transformedItem.Target;

                // Parent lookups are scoped to one transformed item and keyed by RecordId. A
                // parent must come before its children in the list, or the child falls back to the
                // catalog root.
                var categoryLinks = new Dictionary<string, ContentReference>();

                foreach (var categoryToSave in categories)
                {
                    profilingItem.MonitorStep(() =>
                    {
                        var node = categoryToSave.Node;
                        // The parent must be set before the save, so a new node is created in the
                        // right place.
                        this.SetParent(categoryLinks, categoryToSave, node);
                        var reference = this.SaveCategory(node);

                        _logger.Information(_logMessageBuilder.Save(node));
                        // Added only after a successful save, so later children can resolve this
                        // node as their parent. A repeated RecordId within one item makes Add
                        // throw.
                        categoryLinks.Add(categoryToSave.RecordId, reference);
                    });
                }

                // The item is yielded only after all of its categories are saved, so downstream
                // steps see persisted references.
                yield return transformedItem;
            }
        }

        private void SetParent(IDictionary<string, ContentReference> categoryLinks, CategoryToSave<TCategory> item, TCategory node)
        {
            // A missing parent code resolves to null, and the node then goes directly under the
            // store catalog. Example: a top-level category whose ParentCategory matches no earlier
            // RecordId is placed under _catalog.ContentLink.
            var parentLink = categoryLinks.GetValueOrDefault(item.ParentCategory) ?? this._catalog.ContentLink;

            // The comparison ignores the work (version) ID, so a node already under this parent is
            // left alone and nothing is moved.
            if (parentLink.CompareToIgnoreWorkID(node.ParentLink))
            {
                return;
            }

            // Only content that already exists can be moved. A new node is placed through
            // ParentLink when SaveCategory publishes it.
            if (IsExisting(node))
            {
                // Both access levels are NoAccess, so the move requires no particular access right
                // on the source or the destination.
                _contentRepository.Move(node.ContentLink, parentLink, AccessLevel.NoAccess, AccessLevel.NoAccess);
            }

            node.ParentLink = parentLink;
        }

        private static bool IsExisting(TCategory node)
        {
            // An empty ContentLink means the node has never been saved.
            return !node.ContentLink.IsEmpty();
        }

        private void Initialize()
        {
            var rootLink = _referenceConverter.GetRootLink();
            var languageSelector = this._languageSelectorFactory.Create(this._languageInformation.DefaultLanguage);

            // Finds the catalog whose Name equals the code resolved from the configured store ID,
            // reading children in the default language. Equals is a case-sensitive ordinal match,
            // and First throws InvalidOperationException if no catalog matches.
            this._catalog = this._contentRepository.GetChildren<CatalogContent>(rootLink, languageSelector.Language)
                .First(x => x.Name.Equals(this._catalogCodeResolver.ResolveCode(this._channelConfiguration.StoreId)));
        }

        /// <summary>
        /// Virtual so a subclass can change how a node is persisted. Write records the returned
        /// reference as the parent link for later children.
        /// </summary>
        protected virtual ContentReference SaveCategory(TCategory category)
        {
            return this._contentRepository.Save(category, SaveAction.Publish);
        }
    }
}
