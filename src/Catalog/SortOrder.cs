/*
 * Orders hierarchical loads; ChildrenLast has the same value as ParentsFirst.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
	public enum SortOrder
	{
		ParentsFirst,
		ChildrenFirst,
		ChildrenLast = ParentsFirst
	}
}
