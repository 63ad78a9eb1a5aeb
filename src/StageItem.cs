/*
 * Pairs a staging document with a typed item.
 */
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector
{
	public class StageItem<T>
	{
		public StagingDocument Document { get; set; }

		public T Item { get; set; }
	}
}
