/*
 * Writes a sequence of items for an import, under a profiling item.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector
{
	public interface IWriter<in T>
	{
		void Write(ImportContext context, IEnumerable<T> items, IRuntimeProfilingItem profilingItem);
	}
}
