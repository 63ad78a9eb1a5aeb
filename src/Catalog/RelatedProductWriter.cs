/*
 * Replaces each product's stored associations with the given set: targets no longer listed are
 * removed, and the listed relations are written with the product as their source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class RelatedProductWriter : IWriter<RelatedProductToSave>
    {
        private readonly ILinksRepository _linkRepository;
        public RelatedProductWriter(ILinksRepository linkRepository)
        {
            if (linkRepository == null)
            {
                throw new ArgumentNullException("linkRepository");
            }
            _linkRepository = linkRepository;
        }

        public void Write(ImportContext context, IEnumerable<RelatedProductToSave> items, IRuntimeProfilingItem profilingItem)
        {
            foreach (RelatedProductToSave relatedProductToSave in items)
            {
                profilingItem.MonitorStep(
                    () =>
                    {
                        // Materialized before any removal, so the lazy filter below reads a fixed
                        // snapshot.
                        var existingRelations = _linkRepository.GetAssociations(relatedProductToSave.ContentReference).ToArray();

                        // Every relation is given this product as its source, overwriting any
                        // value it carried.
                        relatedProductToSave.EntryRelations.ForEach(x => x.Source = relatedProductToSave.ContentReference);

                        // With existing targets X and Y and new targets Y and Z, only X is
                        // removed; an empty new list removes every existing association.
                        var relationsToDelete = existingRelations.Where(
                            x => relatedProductToSave.EntryRelations.All(y => y.Target != x.Target));

                        _linkRepository.RemoveAssociations(relationsToDelete);
                        _linkRepository.UpdateAssociations(relatedProductToSave.EntryRelations);
                    });
            }
        }
    }
}
