/*
 * Pairs the catalog relations to add or update with those to remove, so a single value carries
 * both lists.
 */
using EPiServer.Commerce.Catalog.Linking;
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class RelationsWrapper
    {
        /// <summary>
        /// Both collections are required: null throws ArgumentNullException, while empty
        /// collections are accepted. The given references are stored as they are.
        /// </summary>
        public RelationsWrapper(IReadOnlyCollection<Relation> relationsToAddOrUpdate, IReadOnlyCollection<Relation> relationsToRemove)
        {
            if (relationsToAddOrUpdate == null)
            {
                throw new ArgumentNullException(nameof(relationsToAddOrUpdate));
            }

            if (relationsToRemove == null)
            {
                throw new ArgumentNullException(nameof(relationsToRemove));
            }

            RelationsToAddOrUpdate = relationsToAddOrUpdate;
            RelationsToRemove = relationsToRemove;
        }

        /// <summary>
        /// Setters are private, so neither list can be replaced after construction.
        /// </summary>
        public IReadOnlyCollection<Relation> RelationsToAddOrUpdate { get; private set; }
        public IReadOnlyCollection<Relation> RelationsToRemove { get; private set; }
    }
}
