/*
 * Exposes the storefront settings of a Configuration object through typed getters. Each getter
 * reads the matching property of the base class's Section once and keeps it in a field. Caching
 * tests for null, so a getter whose section property returns null reads it again on the next call.
 * For example, file system and cloud storage return null while their required value is empty.
 */
using System.Collections.Generic;
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public class StorefrontConfigurationManager<TConfiguration> : Common.Settings.StorefrontCommonConfigurationManager<TConfiguration>, IStorefrontConfigurationManager
        where TConfiguration : class, IStorefrontConfiguration
    {
        private IReadOnlyCollection<IModuleConfiguration> _modules;
        private IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration> _fileSystemMediaDownloaders;
        private IReadOnlyCollection<IHttpMediaDownloaderConfiguration> _httpMediaDownloaders;
        private IReadOnlyCollection<ILoggerConfiguration> _loggers;
        private IFileSystemStorageConfiguration _fileSystemStorageConfiguration;
        private ICloudStorageConfiguration _cloudStorageConfiguration;
        private IPipelineSettings _pipelineSettings;

        /// <summary>
        /// The Configuration goes to the base class, which supplies the Section read by every
        /// getter.
        /// </summary>
        public StorefrontConfigurationManager(Configuration configuration)
            : base(configuration)
        {
        }

        public IReadOnlyCollection<IModuleConfiguration> GetModuleConfigurations()
        {
            // Modules are read once; later calls return the same collection.
            return _modules ?? (_modules = Section.Modules);
        }

        public IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration> GetFileSystemMediaDownloaderConfigurations()
        {
            return _fileSystemMediaDownloaders ?? (_fileSystemMediaDownloaders = Section.FileSystemMediaDownloaders);
        }

        public IReadOnlyCollection<IHttpMediaDownloaderConfiguration> GetHttpMediaDownloaderConfigurations()
        {
            return _httpMediaDownloaders ?? (_httpMediaDownloaders = Section.HttpMediaDownloaders);
        }

        public IReadOnlyCollection<ILoggerConfiguration> GetLoggerConfigurations()
        {
            return _loggers ?? (_loggers = Section.Loggers);
        }

        public IFileSystemStorageConfiguration GetFileSystemStorageConfiguration()
        {
            // If the section returns null, nothing is cached and the section is asked again next
            // time.
            return _fileSystemStorageConfiguration ?? (_fileSystemStorageConfiguration = Section.FileSystemStorageConfiguration);
        }

        public ICloudStorageConfiguration GetCloudStorageConfiguration()
        {
            // Cached only once the section returns a non-null value.
            return _cloudStorageConfiguration ?? (_cloudStorageConfiguration = Section.CloudStorageConfiguration);
        }

        public IPipelineSettings GetPipelineSettings()
        {
            // Pipeline settings are cached the first time they are non-null.
            return _pipelineSettings ?? (_pipelineSettings = Section.PipelineSettings);
        }
    }
}
