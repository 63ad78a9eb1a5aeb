/*
 * Configuration collection of logger entries: it creates a LoggerConfigurationElement for each
 * child element and uses that element's name as its key.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class LoggerConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new LoggerConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((LoggerConfigurationElement)element).Name;
        }
    }
}
