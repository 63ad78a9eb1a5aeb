/*
 * Deletes the content references that each transformed category set carries, one monitored step
 * per reference, and passes the item on only after its deletions have run. Because Write is an
 * iterator, nothing is deleted until the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer;
using EPiServer.Core;
using EPiServer.Security;


namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryDeletionWriter<TCategorySetDto> : IWriter<TCategorySetDto, IReadOnlyCollection<ContentReference>> where TCategorySetDto : ICategorySetDto
    {
        private readonly IContentRepository _contentRepository;

        public CategoryDeletionWriter(IContentRepository contentRepository)
        {
            if (contentRepository == null) { throw new ArgumentNullException(nameof(contentRepository)); }

            _contentRepository = contentRepository;
        }

        public IEnumerable<TransformedItem<TCategorySetDto, IReadOnlyCollection<ContentReference>>> Write(
            ImportContext context, IEnumerable<TransformedItem<TCategorySetDto, IReadOnlyCollection<ContentReference>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null) { throw new ArgumentNullException(nameof(transformedItems)); }

            foreach (var transformedItem in transformedItems)
            {
                foreach (var contentRef in transformedItem.Target)
                {
                    profilingItem.MonitorStep(() => DeleteCategory(contentRef));
                }

                yield return transformedItem;
            }
        }

        /// <summary>
        /// Force-deletes the content even if other content references it, and passes
        /// AccessLevel.NoAccess so no access rights are required; subclasses can override this to
        /// change how a category is removed.
        /// </summary>
        protected virtual void DeleteCategory(ContentReference contentReference)
        {
            _contentRepository.Delete(contentReference, true, AccessLevel.NoAccess);
        }
    }
}
