/*
 * Describes a storefront tool by name, priority, tab and iframe address, and supplies its headers,
 * rows and activities; ColumnType lists the Text and Button column kinds.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Tooling
{
	public interface IStorefrontTool
	{
		string Name { get; }
		int Priority { get; }
		string Tab { get; }
		string IframeUrl { get; }
		IEnumerable<string> Headers();
		IEnumerable<Row> Rows();
		IEnumerable<Activity> Activities();
	}
	public enum ColumnType
	{
		Text,
		Button
	}
}
