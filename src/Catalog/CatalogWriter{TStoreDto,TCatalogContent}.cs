/*
 * Publishes each catalog that the transformer and patcher produced, and logs one progress message
 * per save. Items are saved one at a time as the caller enumerates the result, and each item is
 * yielded after it is saved.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Logging;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Logging;
using EPiServer.Security;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CatalogWriter<TStoreDto, TCatalogContent> : IWriter<TStoreDto, TCatalogContent>
        where TStoreDto : IStoreDto
        where TCatalogContent : CatalogContent
    {
        private readonly IContentRepository _contentRepository;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly ILogger _logger;

        public CatalogWriter(IContentRepository contentRepository, IStorefrontLoggerFactory loggerFactory, ILogMessageBuilder logMessageBuilder)
        {
            if (contentRepository == null)
            {
                throw new ArgumentNullException(nameof(contentRepository));
            }

            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            _contentRepository = contentRepository;
            _logMessageBuilder = logMessageBuilder;
            _logger = loggerFactory.ProgressLogger;
        }

        public IEnumerable<TransformedItem<TStoreDto, TCatalogContent>> Write(
            ImportContext context,
            IEnumerable<TransformedItem<TStoreDto, TCatalogContent>> transformedItems,
            IRuntimeProfilingItem profilingItem)
        {
            // The check runs only when enumeration starts, not when Write is called, because the
            // method is an iterator.
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            foreach (var transformedItem in transformedItems)
            {
                // Saving and logging run inside one profiled step, so the step's time covers both.
                profilingItem.MonitorStep(() =>
                {
                    var catalog = transformedItem.Target;

                    SaveCatalog(catalog);

                    // The log message is built from the catalog after it is saved.
                    _logger.Information(_logMessageBuilder.Save(catalog));
                });

                yield return transformedItem;
            }
        }

        /// <summary>
        /// Subclasses can override this to change how a catalog is saved. Write ignores the
        /// returned reference.
        /// </summary>
        protected virtual ContentReference SaveCatalog(TCatalogContent catalogContent)
        {
            // Saves with Publish, so the change goes live at once. AccessLevel.NoAccess skips the
            // current user's permission check.
            return _contentRepository.Save(catalogContent, SaveAction.Publish, AccessLevel.NoAccess);
        }
    }
}
