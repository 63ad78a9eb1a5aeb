/*
 * Saves and publishes products with their variations, then makes the product-to-variation
 * relations match the import. For each item, Write publishes the product and every variation. It
 * then compares the relations stored for the product with the imported variation links: missing
 * relations are added, and extra ones are removed along with their target variations. Each item
 * runs inside its own profiling step.
 */
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Logging;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Logging;
using EPiServer.Security;
using Mediachase.Commerce.Catalog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductWriter<TProduct, TVariation> : IWriter<ProductToSave<TProduct, TVariation>>
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        private readonly IContentRepository _contentRepository;
        private readonly ILinksRepository _linkRepository;
        private readonly ReferenceConverter _referenceConverter;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly ILogger _logger;

        public ProductWriter(
            IContentRepository contentRepository,
            ILinksRepository linkRepository,
            ReferenceConverter referenceConverter,
            IStorefrontLoggerFactory loggerFactory,
            ILogMessageBuilder logMessageBuilder)
        {
            if (contentRepository == null) throw new ArgumentNullException("contentRepository");
            if (linkRepository == null) throw new ArgumentNullException("linkRepository");
            if (referenceConverter == null) throw new ArgumentNullException("referenceConverter");
            if (loggerFactory == null) throw new ArgumentNullException("loggerFactory");
            if (logMessageBuilder == null) throw new ArgumentNullException("logMessageBuilder");

            _contentRepository = contentRepository;
            _linkRepository = linkRepository;
            _referenceConverter = referenceConverter;
            _logger = loggerFactory.ProgressLogger;
            _logMessageBuilder = logMessageBuilder;
        }

        public void Write(ImportContext context, IEnumerable<ProductToSave<TProduct, TVariation>> items, IRuntimeProfilingItem profilingItem)
        {
            if (items == null) throw new ArgumentNullException("items");

            foreach (var item in items)
            {
                profilingItem.MonitorStep(() =>
                {
                    var productLink = _contentRepository.Save(item.Product, SaveAction.Publish, AccessLevel.NoAccess);
                    _logger.Information(_logMessageBuilder.Save(item.Product));
                    // Rebuilds the product link from its ID as a catalog entry link with version
                    // argument 0, the same form used for the variation links. The tuple
                    // comparisons below therefore match on the catalog entry, not on a saved
                    // version.
                    productLink = _referenceConverter.GetContentLink(productLink.ID, CatalogContentType.CatalogEntry, 0);

                    // This query is lazy. The variations are saved only when importConnections is
                    // built with ToArray, after the stored relations have been read. Distinct
                    // drops repeated links, and a null Variations collection throws.
                    var importedVariationLinks = item.Variations.Select(variation => _contentRepository.Save(variation, SaveAction.Publish, AccessLevel.NoAccess))
                        .Select(variationLink => _referenceConverter.GetContentLink(variationLink.ID, CatalogContentType.CatalogEntry, 0)).Distinct();

                    var existingConnections = _linkRepository.GetRelationsBySource<ProductVariation>(productLink).ToArray();

                    var importConnections = importedVariationLinks.Select(v => Tuple.Create(productLink, v)).ToArray();
                    var existingConnectionItems = existingConnections.Select(r => Tuple.Create(r.Source, r.Target)).ToArray();

                    // Tuple equality compares both the source and the target link. Example: stored
                    // targets A and B with imported targets B and C give a new relation to C and a
                    // stale relation to A.
                    var newRelations = importConnections.Where(x => !existingConnectionItems.Contains(x))
                        .Select(x => new ProductVariation {Source = x.Item1, Target = x.Item2})
                        .ToArray();

                    var staleRelations = existingConnectionItems.Where(x => !importConnections.Contains(x))
                        .Select(x => new ProductVariation {Source = x.Item1, Target = x.Item2})
                        .ToArray();

                    _linkRepository.UpdateRelations(newRelations);
                    _linkRepository.RemoveRelations(staleRelations);

                    // Each variation whose relation was removed is force-deleted with no access
                    // check, not just unlinked.
                    foreach (var staleRelation in staleRelations)
                        _contentRepository.Delete(staleRelation.Target, true, AccessLevel.NoAccess);
                });
            }
        }
    }
}
