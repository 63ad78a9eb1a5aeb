/*
 * Reads one language entry from configuration; its name attribute is both the language value and
 * the key its collection uses.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class LanguageConfigurationElement : ConfigurationElement, ILanguageConfiguration
    {
        private const string NameFieldName = "name";

        [ConfigurationProperty(NameFieldName)]
        public string Name
        {
            get { return this[NameFieldName] as string; }
        }
    }
}
