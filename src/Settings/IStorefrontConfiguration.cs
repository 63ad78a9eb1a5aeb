/*
 * Gathers the whole connector configuration on top of the common configuration. It holds the
 * modules, media downloaders and loggers as lists, plus the file system storage, cloud storage and
 * pipeline settings. Each member matches one getter of IStorefrontConfigurationManager.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Settings;

namespace Prinerio.Storefront.Connector.Settings
{
    public interface IStorefrontConfiguration: IStorefrontCommonConfiguration
    {
        /// <summary>
        /// Nests the settings: each module holds its channels, and each channel holds its
        /// languages.
        /// </summary>
        IReadOnlyCollection<IModuleConfiguration> Modules { get; }
        IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration> FileSystemMediaDownloaders { get; }
        IReadOnlyCollection<IHttpMediaDownloaderConfiguration> HttpMediaDownloaders { get; }
        IReadOnlyCollection<ILoggerConfiguration> Loggers { get; }
        IFileSystemStorageConfiguration FileSystemStorageConfiguration { get; }
        ICloudStorageConfiguration CloudStorageConfiguration { get; }
        IPipelineSettings PipelineSettings { get; } 
    }
}
