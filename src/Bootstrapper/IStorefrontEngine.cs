/*
 * Returns the module factory for a module name and one channel's configuration.
 */
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
	public interface IStorefrontEngine
	{
		IModuleFactory GetModuleFactory(string moduleName, IChannelConfiguration channelConfiguration);
	}
}
