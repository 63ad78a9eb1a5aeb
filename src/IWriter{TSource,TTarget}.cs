/*
 * Writes transformed source-to-target items within an import context, recording under a profiling
 * item. It returns a sequence of transformed items.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector
{
	public interface IWriter<TSource, TTarget>
	{
		IEnumerable<TransformedItem<TSource, TTarget>> Write(ImportContext context, IEnumerable<TransformedItem<TSource, TTarget>> transformedItems, IRuntimeProfilingItem profilingItem);
	}
}
