/*
 * Declares initialization against a StructureMap container and access to the storefront engine.
 */
using StructureMap;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
	public interface IStorefrontBootstrapper
	{
		void Initialize(IContainer container);

		IStorefrontEngine GetEngine();
	}
}
