/*
 * Configuration collection of HTTP media downloader entries: it creates an
 * HttpMediaDownloaderConfigurationElement for each child and keys each by its name, not by its
 * store id.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class HttpMediaDownloaderConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new HttpMediaDownloaderConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((HttpMediaDownloaderConfigurationElement)element).Name;
        }
    }
}
