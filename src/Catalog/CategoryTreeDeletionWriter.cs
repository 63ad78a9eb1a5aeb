/*
 * Deletes the category references collected by CategoryTreeDeletionTransformer, in the order
 * given. Each tree is yielded after all its deletions are done.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer;
using EPiServer.Core;
using EPiServer.Security;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryTreeDeletionWriter<TCategoryTreeDto> : IWriter<TCategoryTreeDto, IReadOnlyCollection<ContentReference>>
        where TCategoryTreeDto : ICategoryTreeDto
    {
        private readonly IContentRepository _contentRepository;

        public CategoryTreeDeletionWriter(IContentRepository contentRepository)
        {
            if (contentRepository == null)
            {
                throw new ArgumentNullException(nameof(contentRepository));
            }

            _contentRepository = contentRepository;
        }

        /// <summary>
        /// This is an iterator, so nothing is deleted until the result is enumerated, and the null
        /// check also waits until then.
        /// </summary>
        public IEnumerable<TransformedItem<TCategoryTreeDto, IReadOnlyCollection<ContentReference>>> Write(ImportContext context, IEnumerable<TransformedItem<TCategoryTreeDto, IReadOnlyCollection<ContentReference>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            foreach (var transformedItem in transformedItems)
            {
                foreach (var contentReference in transformedItem.Target)
                {
                    // Each deletion is its own profiled step, so the step count equals the number
                    // of categories deleted.
                    profilingItem.MonitorStep(() =>
                    {
                        DeleteCategory(contentReference);
                    });
                }

                yield return transformedItem;
            }
        }

        /// <summary>
        /// Subclasses can override this to change how a category is removed.
        /// </summary>
        protected virtual void DeleteCategory(ContentReference contentReference)
        {
            // The second argument forces the delete even if other content still references the
            // category. AccessLevel.NoAccess skips the permission check.
            _contentRepository.Delete(contentReference, true, AccessLevel.NoAccess);
        }
    }
}
