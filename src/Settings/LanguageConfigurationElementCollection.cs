/*
 * Configuration collection of language entries: it creates a LanguageConfigurationElement for each
 * child element and uses that element's name as its key.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class LanguageConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new LanguageConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((LanguageConfigurationElement)element).Name;
        }
    }
}
