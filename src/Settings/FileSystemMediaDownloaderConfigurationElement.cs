/*
 * Reads one file-system media downloader entry from configuration: a name that keys it in its
 * collection, a media path and an optional store id.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class FileSystemMediaDownloaderConfigurationElement : ConfigurationElement, IFileSystemMediaDownloaderConfiguration
    {
        private const string NameFieldName = "name";
        private const string MediaPathFieldName = "mediaPath";
        private const string StoreIdFieldName = "storeId";

        [ConfigurationProperty(NameFieldName)]
        public string Name
        {
            get { return this[NameFieldName] as string; }
        }

        [ConfigurationProperty(MediaPathFieldName)]
        public string MediaPath
        {
            get { return this[MediaPathFieldName] as string; }
        }

        [ConfigurationProperty(StoreIdFieldName)]
        public string StoreId
        {
            // Turns an absent or empty store id into null, so callers only need to test for null;
            // for example storeId="" gives null.
            get { return string.IsNullOrEmpty(this[StoreIdFieldName] as string) ? null : (string)this[StoreIdFieldName]; }
        }
    }
}
