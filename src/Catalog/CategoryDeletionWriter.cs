/*
 * Deletes each content reference it receives, one profiled step per reference, in the order the
 * collections list them.
 */
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer;
using EPiServer.Core;
using EPiServer.Security;
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
	public class CategoryDeletionWriter : IWriter<IReadOnlyCollection<ContentReference>>
	{
		private readonly IContentRepository _contentRepository;
		public CategoryDeletionWriter(IContentRepository contentRepository)
		{
			if (contentRepository == null)
			{
				throw new ArgumentNullException("contentRepository");
			}
			_contentRepository = contentRepository;
		}

		public void Write(ImportContext context, IEnumerable<IReadOnlyCollection<ContentReference>> items, IRuntimeProfilingItem profilingItem)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			foreach (var collection in items)
			{
				foreach (var contentReference in collection)
				{
					profilingItem.MonitorStep(() =>
					{
						// The true argument forces the delete, and AccessLevel.NoAccess requires
						// no access rights. An exception here ends both loops and leaves the
						// remaining references in place.
						_contentRepository.Delete(contentReference, true, AccessLevel.NoAccess);
					});
				}
			}
		}
	}
}
