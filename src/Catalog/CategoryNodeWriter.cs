/*
 * Saves and publishes transformed category nodes, placing each one under its parent. A parent is
 * looked for first among categories saved earlier in the same Write enumeration and then among
 * existing catalog nodes; an empty parent id means the catalog root, which is found by name in the
 * default language at the start of Write. Parents must therefore appear before their children in
 * the input unless they already exist; otherwise the write stops with an exception. Existing nodes
 * whose parent changed are moved in the repository before they are saved.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using EPiServer;
    using EPiServer.Commerce.Catalog.ContentTypes;
    using EPiServer.Core;
    using EPiServer.DataAccess;
    using EPiServer.Security;
    using EPiServer.Logging;
    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Diagnostics;
    using Prinerio.Storefront.Connector.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Mediachase.Commerce.Catalog;
    using Castle.Core.Internal;
    using Prinerio.Storefront.Connector.Settings;
    using Prinerio.Storefront.Connector.Logging;

    public class CategoryNodeWriter<TCategoryNodeDto, TCategory> : IWriter<TCategoryNodeDto, CategoryToSave<TCategory>>
        where TCategoryNodeDto : ICategoryNodeDto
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
        private readonly IExistingCategoryLookup<TCategory> _existingContentLookup;
        private readonly ICategoryCodeResolver _categoryCodeResolver;
        /// <summary>
        /// Set by Initialize at the start of each Write and used as the parent for top-level
        /// categories.
        /// </summary>
        private CatalogContent _catalog;

        public CategoryNodeWriter(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            ILanguageInformation languageInformation,
            LanguageSelectorFactory languageSelectorFactory,
            IChannelConfiguration channelConfiguration,
            ICatalogCodeResolver catalogCodeResolver,
            IStorefrontLoggerFactory loggerFactory,
            ILogMessageBuilder logMessageBuilder,
            IExistingCategoryLookup<TCategory> existingContentLookup,
            ICategoryCodeResolver categoryCodeResolver)
        {
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            _languageInformation = languageInformation ?? throw new ArgumentNullException(nameof(languageInformation));
            _languageSelectorFactory = languageSelectorFactory ?? throw new ArgumentNullException(nameof(languageSelectorFactory));
            _channelConfiguration = channelConfiguration ?? throw new ArgumentNullException(nameof(channelConfiguration));
            _catalogCodeResolver = catalogCodeResolver ?? throw new ArgumentNullException(nameof(catalogCodeResolver));
            _logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));
            _existingContentLookup = existingContentLookup ?? throw new ArgumentNullException(nameof(existingContentLookup));
            _categoryCodeResolver = categoryCodeResolver ?? throw new ArgumentNullException(nameof(categoryCodeResolver));

            if (loggerFactory == null)
            {
                throw new ArgumentNullException("loggerFactory");
            }
            _logger = loggerFactory.ProgressLogger;
        }

        public IEnumerable<TransformedItem<TCategoryNodeDto, CategoryToSave<TCategory>>> Write(ImportContext context, IEnumerable<TransformedItem<TCategoryNodeDto, CategoryToSave<TCategory>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new ArgumentNullException("transformedItems");
            }

            // Runs when enumeration starts, before any item is written, because SetExistingParent
            // needs the catalog.
            profilingItem.Monitor(Initialize);

            // Maps record id to saved link for items written in this enumeration only; a record id
            // seen twice makes Add throw ArgumentException.
            var categoryLinks = new Dictionary<string, ContentReference>();

            foreach (var transformedItem in transformedItems)
            {
                profilingItem.MonitorStep(() =>
                {
                    var node = transformedItem.Target.Node;

                    // Checking the batch first lets a child use the link its parent received
                    // earlier in this loop. The existing-content lookup is the fallback, and if
                    // both fail the item is rejected and enumeration stops with the exception.
                    if (!SetParentFromCurrentItems(categoryLinks, transformedItem.Target, node) &&
                        !SetExistingParent(node, context.Language, transformedItem.Target.ParentCategory))
                    {
                        throw new InvalidOperationException($"Parent category {transformedItem.Target.ParentCategory} was missing when we tried to create category {transformedItem.Target.RecordId}");
                    }

                    var link = SaveCategory(node);

                    _logger.Information(_logMessageBuilder.Save(node));

                    categoryLinks.Add(transformedItem.Target.RecordId, link);
                });

                yield return transformedItem;
            }
        }

        /// <summary>
        /// Publishes directly, with AccessLevel.NoAccess, so no access rights are checked.
        /// </summary>
        protected ContentReference SaveCategory(TCategory category)
        {
            return _contentRepository.Save(category, SaveAction.Publish, AccessLevel.NoAccess);
        }

        /// <summary>
        /// Returns false, leaving the node untouched, when no item saved earlier in this loop has
        /// the parent record id; top-level items, whose parent id is empty, normally fall through
        /// to SetExistingParent this way.
        /// </summary>
        private bool SetParentFromCurrentItems(IDictionary<string, ContentReference> categoryLinks, CategoryToSave<TCategory> item, TCategory node)
        {
            var parentLink = categoryLinks.GetValueOrDefault(item.ParentCategory);

            if (parentLink == null)
            {
                return false;
            }

            LinkAndMove(node, parentLink);

            return true;
        }

        /// <summary>
        /// An empty parent id places the node directly under the catalog. Otherwise the parent is
        /// looked up by its resolved code in the import language, and false is returned if it is
        /// missing or has no link.
        /// </summary>
        private bool SetExistingParent(TCategory node, string language, string parentCategoryId)
        {
            var parentLink = (ContentReference)_catalog.ContentLink;

            if (!parentCategoryId.IsNullOrEmpty())
            {
                var parentCode = _categoryCodeResolver.ResolveCode(parentCategoryId);
                var parentCategory = _existingContentLookup.GetExistingOrNull(language, parentCode);

                if (parentCategory == null || parentCategory.ContentLink == null)
                {
                    return false;
                }

                parentLink = parentCategory.ContentLink;
            }

            LinkAndMove(node, parentLink);

            return true;
        }

        /// <summary>
        /// Nothing happens when the node already has this parent, compared without work ids so that
        /// a different version of the same content counts as equal.
        /// </summary>
        private void LinkAndMove(TCategory node, ContentReference parentLink)
        {
            if (parentLink.CompareToIgnoreWorkID(node.ParentLink))
            {
                return;
            }

            // Only stored content can be moved; a new node just gets ParentLink set and is placed
            // there when it is saved.
            if (IsExisting(node))
            {
                _contentRepository.Move(node.ContentLink, parentLink, AccessLevel.NoAccess, AccessLevel.NoAccess);
            }

            node.ParentLink = parentLink;
        }

        private static bool IsExisting(TCategory node)
        {
            return !node.ContentLink.IsEmpty();
        }

        /// <summary>
        /// Uses the default language rather than the import language, so the catalog is found by
        /// its default-language name; First throws InvalidOperationException when no catalog
        /// matches.
        /// </summary>
        private void Initialize()
        {
            var root = _referenceConverter.GetRootLink();
            var selector = _languageSelectorFactory.Create(_languageInformation.DefaultLanguage);

            _catalog = _contentRepository.GetChildren<CatalogContent>(root, selector.Language)
                .First(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.StoreId)));

        }
    }
}
