/*
 * Reads one HTTP media downloader entry from configuration: a name that keys it in its collection,
 * and a store id. Unlike the file-system downloader, this getter returns an empty store id as
 * stored and does not turn it into null.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class HttpMediaDownloaderConfigurationElement : ConfigurationElement, IHttpMediaDownloaderConfiguration
    {
        private const string NameFieldName = "name";
        private const string StoreIdFieldName = "storeId";

        [ConfigurationProperty(NameFieldName)]
        public string Name
        {
            get { return this[NameFieldName] as string; }
        }

        [ConfigurationProperty(StoreIdFieldName)]
        public string StoreId
        {
            get { return this[StoreIdFieldName] as string; }
        }
    }
}
