/*
 * Deletes catalog nodes by the content links produced by the deletion transformer and passes each
 * item on after its node has been deleted.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System;
    using System.Collections.Generic;
    using EPiServer;
    using EPiServer.Core;
    using EPiServer.Security;
    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Diagnostics;

    public class CategoryNodeDeletionWriter<TCategoryNodeDeletionDto> : IWriter<TCategoryNodeDeletionDto, ContentReference>
        where TCategoryNodeDeletionDto : ICategoryNodeDeletionDto
    {
        private readonly IContentRepository _contentRepository;

        public CategoryNodeDeletionWriter(IContentRepository contentRepository)
        {
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
        }

        /// <summary>
        /// Deletion happens lazily: a node is deleted only when the caller pulls its item, and
        /// items that are never enumerated are never deleted.
        /// </summary>
        public IEnumerable<TransformedItem<TCategoryNodeDeletionDto, ContentReference>> Write(ImportContext context, IEnumerable<TransformedItem<TCategoryNodeDeletionDto, ContentReference>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new ArgumentNullException("transformedItems");
            }

            foreach (var transformedItem in transformedItems)
            {
                profilingItem.MonitorStep(() => DeleteCategory(transformedItem.Target));

                yield return transformedItem;
            }
        }

        /// <summary>
        /// The force flag is set and the required access level is NoAccess, so the repository
        /// deletes without checking the current user's rights; override this method to change how
        /// deletion is done.
        /// </summary>
        protected virtual void DeleteCategory(ContentReference category)
        {
            _contentRepository.Delete(category, true, AccessLevel.NoAccess);
        }
    }
}
