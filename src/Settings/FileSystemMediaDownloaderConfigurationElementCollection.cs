/*
 * Configuration collection of file-system media downloader entries: it creates a
 * FileSystemMediaDownloaderConfigurationElement for each child and keys each by its name, not by
 * its store id.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class FileSystemMediaDownloaderConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new FileSystemMediaDownloaderConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((FileSystemMediaDownloaderConfigurationElement)element).Name;
        }
    }
}
