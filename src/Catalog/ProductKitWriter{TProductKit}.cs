/*
 * Saves each prepared bundle and brings its bundle-entry relations in line with the prepared list.
 * Each bundle is published first, because the saved content link is needed as the source of its
 * relations. Stored relations whose target is missing from the new list are then removed. Every
 * new entry is then pointed at the saved link and written, so entries that already exist are
 * updated and the rest are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Logging;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.DataAccess;
using EPiServer.Logging;
using EPiServer.Security;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductKitWriter<TProductKit> : IWriter<ProductKitToSave<TProductKit>> where TProductKit : BundleContent, IBundleConfiguration
    {
        private readonly IContentRepository _contentRepository;
        private readonly ILinksRepository _linkRepository;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly ILogger _logger;

        public ProductKitWriter(IContentRepository contentRepository, ILinksRepository linkRepository, IStorefrontLoggerFactory loggerFactory, ILogMessageBuilder logMessageBuilder)
        {
            if (contentRepository == null)
            {
                throw new ArgumentNullException("contentRepository");
            }
            if (linkRepository == null)
            {
                throw new ArgumentNullException("linkRepository");
            }
            if (loggerFactory == null)
            {
                throw new ArgumentNullException("loggerFactory");
            }
            if (logMessageBuilder == null)
            {
                throw new ArgumentNullException("logMessageBuilder");
            }

            _contentRepository = contentRepository;
            _linkRepository = linkRepository;
            // Save messages go to the factory's progress logger.
            _logger = loggerFactory.ProgressLogger;
            _logMessageBuilder = logMessageBuilder;
        }

        public void Write(ImportContext context, IEnumerable<ProductKitToSave<TProductKit>> items, IRuntimeProfilingItem profilingItem)
        {
            foreach (var productKitToSave in items)
            {
                // AccessLevel.NoAccess means the save does not check the current user's access
                // rights, and SaveAction.Publish makes the saved version live.
                var savedContentLink = _contentRepository.Save(productKitToSave.Bundle, SaveAction.Publish, AccessLevel.NoAccess);
                _logger.Information(_logMessageBuilder.Save(productKitToSave.Bundle));
                // ToArray takes a fixed snapshot of the stored relations before any are removed.
                var bundleEntries = _linkRepository.GetRelationsBySource<BundleEntry>(savedContentLink).ToArray();
                // Example: if the stored targets are A, B and C and the new entries target A and
                // D, then B and C are removed, and A and D are then written by UpdateRelation.
                var bundleRelationsToRemove = bundleEntries.Where(x => productKitToSave.BundleEntries.All(y => y.Target != x.Target));
                _linkRepository.RemoveRelations(bundleRelationsToRemove);

                foreach (var bundleEntry in productKitToSave.BundleEntries)
                {
                    // The source is set from the saved link, because a new bundle has no usable
                    // content link until Save returns.
                    bundleEntry.Source = savedContentLink;
                    _linkRepository.UpdateRelation(bundleEntry);
                }
            }
        }
    }
}
