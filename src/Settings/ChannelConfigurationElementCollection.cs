/*
 * Configuration collection of channel entries: it creates a ChannelConfigurationElement for each
 * child element and uses that element's store id as its key.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class ChannelConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ChannelConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ChannelConfigurationElement)element).StoreId;
        }
    }
}
