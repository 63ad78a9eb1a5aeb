/*
 * Holds one channel's store id and its languages, as built from configuration.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Settings;

public class ChannelConfiguration : IChannelConfiguration
{
    public string StoreId { get; set; }

    public IReadOnlyCollection<ILanguageConfiguration> Languages { get; set; }
}
