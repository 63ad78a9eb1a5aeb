/*
 * Reads one module entry from configuration: a name that keys it in its collection, a group, and a
 * nested collection of channel entries. The raw channel collection stays private. Callers get
 * Channels instead, a read-only list of IChannelConfiguration that is built on first access and
 * then cached.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Collections.ObjectModel;
namespace Prinerio.Storefront.Connector.Settings
{
    public class ModuleConfigurationElement : ConfigurationElement, IModuleConfiguration
    {
        private const string NameFieldName = "name";
        private const string GroupFieldName = "group";
        private const string ChannelsFieldName = "channels";
        /// <summary>
        /// Null until Channels is first read; later reads return this same list even if the
        /// underlying collection changes.
        /// </summary>
        private IReadOnlyCollection<IChannelConfiguration> _channels;

        [ConfigurationProperty(NameFieldName)]
        public string Name
        {
            get { return this[NameFieldName] as string; }
        }

        [ConfigurationProperty(GroupFieldName)]
        public string Group
        {
            get { return this[GroupFieldName] as string; }
        }

        [ConfigurationProperty(ChannelsFieldName)]
        private ChannelConfigurationElementCollection ChannelConfigurationElementCollection
        {
            get { return this[ChannelsFieldName] as ChannelConfigurationElementCollection; }
        }

        public IReadOnlyCollection<IChannelConfiguration> Channels
        {
            get
            {
                if (_channels != null)
                {
                    return _channels;
                }

                // The cast holds because the channel collection's CreateNewElement only creates
                // ChannelConfigurationElement instances.
                _channels = new ReadOnlyCollection<ChannelConfigurationElement>(this.ChannelConfigurationElementCollection.Cast<ChannelConfigurationElement>().ToList());
                return _channels;
            }
        }
    }
}
