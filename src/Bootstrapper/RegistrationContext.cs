/*
 * Pairs a StructureMap configuration expression with a channel configuration and exposes both as
 * read-only properties. The constructor rejects null for either argument, so both properties are
 * non-null for the object's lifetime. Neither can be replaced after construction.
 */
using System;
using StructureMap;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
    public class RegistrationContext
    {
        private readonly ConfigurationExpression _configurationExpression;
        private readonly IChannelConfiguration _channelConfiguration;

        public RegistrationContext(ConfigurationExpression configurationExpression, IChannelConfiguration channelConfiguration)
        {
            if (configurationExpression == null)
            {
                throw new ArgumentNullException("configurationExpression");
            }

            if (channelConfiguration == null)
            {
                throw new ArgumentNullException("channelConfiguration");
            }

            _configurationExpression = configurationExpression;
            _channelConfiguration = channelConfiguration;
        }

        public ConfigurationExpression ConfigurationExpression
        {
          get { return _configurationExpression; }
        }

        public IChannelConfiguration ChannelConfiguration
        {
            get { return _channelConfiguration; }
        }
    }
}
