/*
 * Saves transformed product kits and brings their catalog relations in line with what the
 * transformer produced. For each item, Write publishes the bundle, turns the returned link into a
 * version-free entry link and reads every current child and parent relation. It then points the
 * desired relations at the saved bundle and hands both sets to GroupRelations, which splits them
 * into relations to add or update and relations to remove. Write is an iterator, so nothing is
 * saved until the caller enumerates, and each item is fully written before it is yielded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Logging;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Logging;
using EPiServer.Security;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductKitWriter<TProductKitDto, TProductKit> : IWriter<TProductKitDto, ProductKitToSave<TProductKit>> where TProductKitDto : IProductKitDto where TProductKit : BundleContent, IBundleConfiguration
    {
        private readonly IContentRepository _contentRepository;
        private readonly IRelationRepository _relationRepository;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly ReferenceConverter _referenceConverter;
        private readonly ILogger _logger;

        public ProductKitWriter(IContentRepository contentRepository,
            IRelationRepository relationRepository,
            IStorefrontLoggerFactory loggerFactory,
            ILogMessageBuilder logMessageBuilder,
            ReferenceConverter referenceConverter)
        {
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            _relationRepository = relationRepository ?? throw new ArgumentNullException(nameof(relationRepository));
            _logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));

            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            // Only the factory's progress logger is kept.
            _logger = loggerFactory.ProgressLogger;
        }

        public IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> Write(ImportContext context, IEnumerable<TransformedItem<TProductKitDto, ProductKitToSave<TProductKit>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                var productKitToSave = transformedItem.Target;

                var productKitLink = SaveProductKit(productKitToSave.Bundle);

                // Rebuilds the reference from the saved ID with version 0. This drops the version
                // part, so relation queries and the new relations use the entry's common link.
                productKitLink = _referenceConverter.GetContentLink(productKitLink.ID, CatalogContentType.CatalogEntry, 0);

                _logger.Information(_logMessageBuilder.Save(productKitToSave.Bundle));

                var relationsToAdd = new List<Relation>();

                var relationsToRemove = new List<Relation>();

                // Both directions are read because category links hold the kit as child and bundle
                // entries hold it as parent.
                var existingRelations = _relationRepository.GetChildren<Relation>(productKitLink).Concat(_relationRepository.GetParents<Relation>(productKitLink)).ToArray();

                // Must run before GroupRelations: a new kit's link exists only after the save, and
                // the comparison works against desired relations that carry it.
                SetContentReferenceOnRelations(productKitToSave, productKitLink);

                GroupRelations(existingRelations, productKitToSave, relationsToAdd, relationsToRemove);

                // Additions and updates are applied before removals.
                _relationRepository.UpdateRelations(relationsToAdd);
                _relationRepository.RemoveRelations(relationsToRemove);

                yield return transformedItem;
            }
        }

        /// <summary>
        /// Changes the relation objects held by productKitToSave in place.
        /// </summary>
        protected virtual void SetContentReferenceOnRelations(ProductKitToSave<TProductKit> productKitToSave, ContentReference productKitLink)
        {
            foreach (var relation in productKitToSave.CategoryRelations)
            {
                relation.Child = productKitLink;
            }

            foreach (var relation in productKitToSave.BundleEntries)
            {
                relation.Parent = productKitLink;
            }
        }

        /// <summary>
        /// Category relations and bundle entries are compared separately, each with its own
        /// comparer. Existing relations of any other type are neither added nor removed.
        /// </summary>
        protected virtual void GroupRelations(Relation[] relations, ProductKitToSave<TProductKit> productKitToSave, List<Relation> relationsToAdd, List<Relation> relationsToRemove)
        {
            var categoryRelations = ContentRelationMapper<NodeEntryRelation>.GetRelations(relations.OfType<NodeEntryRelation>(),
                productKitToSave.CategoryRelations, ContentRelationMapper<NodeEntryRelation>.CompareNodeEntryRelations);

            relationsToAdd.AddRange(categoryRelations.RelationsToAddOrUpdate);
            relationsToRemove.AddRange(categoryRelations.RelationsToRemove);

            var productKitMappingRelations = ContentRelationMapper<BundleEntry>.GetRelations(relations.OfType<BundleEntry>(), productKitToSave.BundleEntries,
                ContentRelationMapper<BundleEntry>.CompareBundleEntries);

            relationsToAdd.AddRange(productKitMappingRelations.RelationsToAddOrUpdate);
            relationsToRemove.AddRange(productKitMappingRelations.RelationsToRemove);
        }

        protected virtual ContentReference SaveProductKit(TProductKit productKit)
        {
            // Publishes immediately. AccessLevel.NoAccess means no access rights are demanded of
            // the current user.
            return _contentRepository.Save(productKit, SaveAction.Publish, AccessLevel.NoAccess);
        }
    }
}
