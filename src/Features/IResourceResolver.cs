/*
 * Checks for named resources in the named assembly and opens them as streams.
 */
using System.IO;

namespace Prinerio.Storefront.Connector.Features
{
	public interface IResourceResolver
	{
		string AssemblyName { get; }
		bool ResourceExists(string name);
		Stream GetResource(string name);
	}
}
