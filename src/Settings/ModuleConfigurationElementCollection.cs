/*
 * Configuration collection of module entries: it creates a ModuleConfigurationElement for each
 * child element and uses that element's name as its key.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class ModuleConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ModuleConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ModuleConfigurationElement)element).Name;
        }
    }
}
