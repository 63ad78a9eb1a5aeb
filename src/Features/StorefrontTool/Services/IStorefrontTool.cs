/*
 * Describes a tool by name and priority. It also returns string key-value output and a list of
 * activities.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Features.StorefrontTool.Models;

namespace Prinerio.Storefront.Connector.Features.StorefrontTool.Services
{
	public interface IStorefrontTool
	{
		string Name { get; }
		int Priority { get; }
		Dictionary<string, string> Output();
		IEnumerable<Activity> Activities();
	}
}
