/*
 * Reads the temporary file path for file-system storage from the temporaryFilePath attribute, and
 * returns null if the stored value is not a string.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class FileSystemStorageConfigurationElement : ConfigurationElement, IFileSystemStorageConfiguration
    {
        private const string TemporaryFilePathFieldName = "temporaryFilePath";

        [ConfigurationProperty(TemporaryFilePathFieldName)]
        public string TemporaryFilePath
        {
            get { return this[TemporaryFilePathFieldName] as string; }
        }
    }
}
