/*
 * Publishes batches of category nodes into the commerce content repository, each placed under its
 * parent category or, failing that, under the catalog that matches the configured channel. Write
 * first calls Initialize to look up that catalog and keep it in _catalog, which SetParent reads,
 * so Initialize has to run before any parent is set. Within each batch, a dictionary maps each
 * source record id to the content reference returned by its save. This lets a later category in
 * the same batch find a parent saved earlier. Links are not carried over from one batch to the
 * next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using Mediachase.Commerce.Catalog;
using EPiServer.Logging;

namespace Prinerio.Storefront.Connector.Catalog
{
    /// <summary>
    /// Saves the categories.
    /// </summary>
    /// <typeparam name="T">Category type.</typeparam>
    public class CategoryWriter<T> : IWriter<IReadOnlyCollection<CategoryToSave<T>>>
        where T : NodeContent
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
        /// Set by Initialize on every Write call; SetParent uses its ContentLink as the fallback
        /// parent.
        /// </summary>
        private CatalogContent _catalog;

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryWriter{T}"/> class.
        /// </summary>
        /// <param name="referenceConverter">Reference converter.</param>
        /// <param name="contentRepository">Content repository.</param>
        /// <param name="languageInformation">Language information.</param>
        /// <param name="languageSelectorFactory">Language selector factory.</param>
        /// <param name="channelConfiguration">Channel configuration.</param>
        /// <param name="catalogCodeResolver">Catalog code resolver.</param>
        /// <param name="loggerFactory">Logger factory.</param>
        /// <param name="logMessageBuilder">Log message builder.</param>
        /// <exception cref="ArgumentNullException">Thrown if any of the arguments are null.</exception>
        public CategoryWriter(ReferenceConverter referenceConverter, IContentRepository contentRepository, ILanguageInformation languageInformation,
            LanguageSelectorFactory languageSelectorFactory, IChannelConfiguration channelConfiguration,
            ICatalogCodeResolver catalogCodeResolver, IStorefrontLoggerFactory loggerFactory, ILogMessageBuilder logMessageBuilder)
        {
            if (referenceConverter == null)
            {
                throw new ArgumentNullException("referenceConverter");
            }

            if (contentRepository == null)
            {
                throw new ArgumentNullException("contentRepository");
            }

            if (languageInformation == null)
            {
                throw new ArgumentNullException("languageInformation");
            }

            if (languageSelectorFactory == null)
            {
                throw new ArgumentNullException("languageSelectorFactory");
            }

            if (channelConfiguration == null)
            {
                throw new ArgumentNullException("channelConfiguration");
            }

            if (catalogCodeResolver == null)
            {
                throw new ArgumentNullException("catalogCodeResolver");
            }

            if (loggerFactory == null)
            {
                throw new ArgumentNullException("loggerFactory");
            }

            if (logMessageBuilder == null)
            {
                throw new ArgumentNullException("logMessageBuilder");
            }   

            _referenceConverter = referenceConverter;
            _contentRepository = contentRepository;
            _languageInformation = languageInformation;
            _languageSelectorFactory = languageSelectorFactory;
            _channelConfiguration = channelConfiguration;
            _catalogCodeResolver = catalogCodeResolver;
            // Only the factory's ProgressLogger is kept, so every save message goes to that
            // logger.
            _logger = loggerFactory.ProgressLogger;
            _logMessageBuilder = logMessageBuilder;
        }

        /// <summary>
        /// Writes the provided items to EPiServer.
        /// </summary>
        /// <param name="context">The import context.</param>
        /// <param name="items">The items to write.</param>
        /// <param name="profilingItem">The profiling item.</param>
        /// <exception cref="ArgumentNullException">Thrown if any of the arguments are null.</exception>
        public void Write(ImportContext context, IEnumerable<IReadOnlyCollection<CategoryToSave<T>>> items, IRuntimeProfilingItem profilingItem)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // Runs once per Write call and before any batch, because SetParent dereferences
            // _catalog.
            profilingItem.Monitor(Initialize);

            foreach (var categoryBatch in items)
            {
                // Example: batch [A (record 1, parent 0), B (record 2, parent 1)]. A is saved and
                // the map holds {1: A's link}, so B goes under A. If B came before A, record 1
                // would not be mapped yet and B would go under the catalog.
                var categoryLinks = new Dictionary<long, ContentReference>();

                foreach (var categoryToSave in categoryBatch)
                {
                    profilingItem.MonitorStep(() =>
                    {
                        T node = categoryToSave.Node;
                        // The parent is set before saving so that a new node is created directly
                        // in the right place.
                        SetParent(categoryLinks, categoryToSave, node);

                        // Publishes straight away with AccessLevel.NoAccess, so no access level is
                        // required of the current user.
                        var categoryLink = _contentRepository.Save(node, SaveAction.Publish, AccessLevel.NoAccess);
                        _logger.Information(_logMessageBuilder.Save(node));

                        // A second category with the same RecordId in one batch makes Add throw,
                        // but only after that node has already been saved and published.
                        categoryLinks.Add(categoryToSave.RecordId, categoryLink);
                    });
                }
            }
        }

        private void SetParent(IDictionary<long, ContentReference> categoryLinks, CategoryToSave<T> item, T node)
        {
            // When the parent record id has no link in this batch, the lookup gives null and the
            // node falls back to the catalog root.
            var parentLink = categoryLinks.GetValueOrDefault(item.ParentCategory) ?? _catalog.ContentLink;

            // no need to change the parent if the category is already child of the parent
            if (parentLink == node.ParentLink)
            {
                return;
            }

            // A node that is already stored is moved in the repository first; a new node only
            // needs ParentLink set before its first save.
            if (IsExisting(node))
            {
                _contentRepository.Move(node.ContentLink, parentLink, AccessLevel.NoAccess, AccessLevel.NoAccess);
            }

            node.ParentLink = parentLink;
        }

        private static bool IsExisting(T node)
        {
            // An empty ContentLink means the node has never been saved.
            return !node.ContentLink.IsEmpty();
        }

        private void Initialize()
        {
            // Among the children of the catalog root, read in the default language, takes the
            // first catalog whose Name equals the code resolved for the channel id; First throws
            // InvalidOperationException when none matches.
            ContentReference rootLink = _referenceConverter.GetRootLink();
            var languageSelector = _languageSelectorFactory.Create(_languageInformation.DefaultLanguage);
            _catalog = _contentRepository.GetChildren<CatalogContent>(rootLink, languageSelector.Language)
                .First(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.ChannelId)));
        }
    }
}
