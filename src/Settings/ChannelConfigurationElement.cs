/*
 * Reads one channel entry from the configuration section: a store id attribute and a nested
 * collection of language entries. Languages exposes that collection as a read-only list that is
 * built on first access and cached in _languages.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Collections.ObjectModel;

namespace Prinerio.Storefront.Connector.Settings
{
    public class ChannelConfigurationElement : ConfigurationElement, IChannelConfiguration
    {
        private const string StoreIdFieldName = "storeId";
        private const string LanguagesFieldName = "languages";
        /// <summary>
        /// Null until Languages is first read; after that the same list is returned, so later
        /// changes to the element collection do not show in it.
        /// </summary>
        private IReadOnlyCollection<ILanguageConfiguration> _languages;

        [ConfigurationProperty(StoreIdFieldName)]
        public string StoreId
        {
            get { return this[StoreIdFieldName] as string; }
        }

        [ConfigurationProperty(LanguagesFieldName)]
        public LanguageConfigurationElementCollection LanguageConfigurationElementCollection
        {
            get { return this[LanguagesFieldName] as LanguageConfigurationElementCollection; }
        }

        public IReadOnlyCollection<ILanguageConfiguration> Languages
        {
            get
            {
                if (_languages != null)
                {
                    return _languages;
                }

                _languages = new ReadOnlyCollection<LanguageConfigurationElement>(this.LanguageConfigurationElementCollection.Cast<LanguageConfigurationElement>().ToList());
                return _languages;
            }
        }
    }
}
