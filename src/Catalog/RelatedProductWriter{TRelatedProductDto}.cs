/*
 * Saves the associations built by the related-product transformer, one item at a time as the
 * result is enumerated. For each item it reads the source's stored associations, sets the source
 * reference on every new association, removes stored associations whose target is absent from the
 * new set, updates with the new set, and yields the item unchanged. Because Write is an iterator,
 * nothing is saved until the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Commerce.Catalog.Linking;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class RelatedProductWriter<TRelatedProductDto> : IWriter<TRelatedProductDto, RelatedProductToSave> where TRelatedProductDto : IRelatedProductDto
    {
        private readonly IAssociationRepository _associationRepository;

        public RelatedProductWriter(IAssociationRepository associationRepository)
        {
            if (associationRepository == null)
            {
                throw new ArgumentNullException(nameof(associationRepository));
            }

            _associationRepository = associationRepository;
        }

        public IEnumerable<TransformedItem<TRelatedProductDto, RelatedProductToSave>> Write(ImportContext context, IEnumerable<TransformedItem<TRelatedProductDto, RelatedProductToSave>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                var transformedRelatedProduct = transformedItem.Target;
                profilingItem.MonitorStep(() =>
                                              {
                                                  var associations = _associationRepository.GetAssociations(transformedRelatedProduct.ContentReference).ToArray();
                                                  // Source is set here because the transformer leaves
                                                  // it unset on newly created associations.
                                                  transformedRelatedProduct.EntryRelations.ForEach(x => { x.Source = transformedRelatedProduct.ContentReference; });

                                                  // Example: stored targets X and Y with new relations
                                                  // to Y and Z remove X, and the update then writes Y
                                                  // and Z.
                                                  var relationsToRemove = associations.Where(x => transformedRelatedProduct.EntryRelations.All(y => y.Target != x.Target));
                                                  _associationRepository.RemoveAssociations(relationsToRemove);

                                                  _associationRepository.UpdateAssociations(transformedRelatedProduct.EntryRelations);
                                              });

                yield return transformedItem;
            }
        }
    }
}
