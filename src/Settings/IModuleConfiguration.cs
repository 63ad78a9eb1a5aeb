/*
 * Describes a module by name and group, together with its channel configurations.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Settings
{
	public interface IModuleConfiguration
	{
		string Name { get; }
		string Group { get; }
		IReadOnlyCollection<IChannelConfiguration> Channels { get; }
	}
}
