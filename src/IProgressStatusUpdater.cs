/*
 * Defines how import progress is recorded on staging documents: marking them processed and storing
 * deletion listings for one language, each under a profiling item.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Common.Staging;
using Mediachase.Commerce.Framework.Distributed;

namespace Prinerio.Storefront.Connector
{
	public interface IProgressStatusUpdater
	{
		void MarkDocumentsAsProcessed(IReadOnlyCollection<StagingDocument> results, IRuntimeProfilingItem profilingItem);
		void StoreDeletionListings(IReadOnlyCollection<StagingDocument> results, string language, IRuntimeProfilingItem profilingItem);
	}
}
