/*
 * Reads the module-set database connection string and optional command timeout from a
 * configuration element, using the same attribute names as the staging settings.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class ModuleSetRepositorySettingsConfigurationElement : ConfigurationElement, IModuleSetRepositorySettings
    {
        private const string ConnectionStringValue = "connectionString";
        private const string CommandTimeoutValue = "commandTimeout";

        [ConfigurationProperty(ConnectionStringValue)]
        public string ConnectionString
        {
            get { return (string)base[ConnectionStringValue]; }
        }

        [ConfigurationProperty(CommandTimeoutValue)]
        public int? CommandTimeout
        {
            get { return (int?)base[CommandTimeoutValue]; }
        }
    }
}
