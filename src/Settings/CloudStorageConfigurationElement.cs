/*
 * Reads cloud storage settings from a configuration element: a connection string and a container
 * name, each from the attribute of that name. Each getter casts with as, so a value that is not a
 * string comes back as null.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class CloudStorageConfigurationElement : ConfigurationElement, ICloudStorageConfiguration
    {
        private const string ConnectionStringFieldName = "connectionString";
        private const string ContainerNameFieldName = "containerName";

        [ConfigurationProperty(ConnectionStringFieldName)]
        public string ConnectionString
        {
            get { return this[ConnectionStringFieldName] as string; }
        }

        [ConfigurationProperty(ContainerNameFieldName)]
        public string ContainerName
        {
            get { return this[ContainerNameFieldName] as string; }
        }
    }
}
