/*
 * Describes a channel by its store id and its configured languages.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Settings
{
	public interface IChannelConfiguration
	{
		string StoreId { get; }
		IReadOnlyCollection<ILanguageConfiguration> Languages { get; }
	}
}
