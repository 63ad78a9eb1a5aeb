/*
 * Exposes the staging database settings from a configuration element: the connection string, the
 * chunk size for document reads and an optional command timeout, each read by its attribute name.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class DatabaseStagingSettingsConfigurationElement : ConfigurationElement, IDatabaseStagingSettings
    {
        private const string ConnectionStringValue = "connectionString";
        private const string ReadingChunkSizeValue = "readingChunkSize";
        private const string CommandTimeoutValue = "commandTimeout";

        [ConfigurationProperty(ConnectionStringValue)]
        public string ConnectionString
        {
            get { return (string)base[ConnectionStringValue]; }
        }

        [ConfigurationProperty(ReadingChunkSizeValue)]
        public int ReadingChunkSize
        {
            // Used as the TOP row count of each chunk query in the staging repository.
            get { return (int)base[ReadingChunkSizeValue]; }
        }

        [ConfigurationProperty(CommandTimeoutValue)]
        public int? CommandTimeout
        {
            get { return (int?)base[CommandTimeoutValue]; }
        }
    }
}
