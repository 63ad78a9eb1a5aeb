/*
 * Configuration section for the storefront connector's modules, media downloaders, loggers,
 * storage and pipeline settings, each bound to a named child element. Protected properties read
 * the raw elements by name, and public properties expose them as interface types and cache them.
 * Collections are copied into read-only lists on first access, so later changes to the element
 * collections are not seen. The two storage properties return null and cache nothing when their
 * required value is empty.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Prinerio.Storefront.Connector.Settings
{
    public class StorefrontConfigurationSection : Common.Settings.StorefrontCommonConfigurationSection, IStorefrontConfiguration
    {
    
        /// <summary>
        /// Element names in the config file. Each must match both the ConfigurationProperty
        /// attribute and the indexer key of its property.
        /// </summary>
        private const string ModulesFieldName = "modules";
        private const string FileSystemMediaDownloaderFieldName = "fileSystemMediaDownloader";
        private const string HttpMediaDownloaderFieldName = "httpMediaDownloader";
        private const string LoggersFieldName = "loggers";
        private const string FileSystemStorageConfigurationFieldName = "fileSystemStorage";
        private const string CloudStorageConfigurationFieldName = "cloudStorage";
        private const string PipelineFieldName = "pipelineSettings";
        /// <summary>
        /// Filled on the first read of the matching public property.
        /// </summary>
        private IReadOnlyCollection<IModuleConfiguration> _modules;
        private IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration> _fileSystemMediaDownloader;
        private IReadOnlyCollection<IHttpMediaDownloaderConfiguration> _httpMediaDownloader;
        private IReadOnlyCollection<ILoggerConfiguration> _loggers;
        private IFileSystemStorageConfiguration _fileSystemStorageConfiguration;
        private ICloudStorageConfiguration _cloudStorageConfiguration;
        private IPipelineSettings _pipelineSettings;

        /// <summary>
        /// Registers "modules" as a child element. The as cast gives null if the stored element is
        /// of another type.
        /// </summary>
        [ConfigurationProperty(ModulesFieldName)]
        protected ModuleConfigurationElementCollection ModuleConfigurationElementCollection
        {
            get { return this[ModulesFieldName] as ModuleConfigurationElementCollection; }
        }

        [ConfigurationProperty(FileSystemMediaDownloaderFieldName)]
        protected FileSystemMediaDownloaderConfigurationElementCollection FileSystemMediaDownloaderConfigurationElementCollection
        {
            get { return this[FileSystemMediaDownloaderFieldName] as FileSystemMediaDownloaderConfigurationElementCollection; }
        }

        [ConfigurationProperty(HttpMediaDownloaderFieldName)]
        protected HttpMediaDownloaderConfigurationElementCollection HttpMediaDownloaderConfigurationElementCollection
        {
            get { return this[HttpMediaDownloaderFieldName] as HttpMediaDownloaderConfigurationElementCollection; }
        }

        [ConfigurationProperty(LoggersFieldName)]
        protected LoggerConfigurationElementCollection LoggerConfigurationElementCollection
        {
            get { return this[LoggersFieldName] as LoggerConfigurationElementCollection; }
        }

        [ConfigurationProperty(FileSystemStorageConfigurationFieldName)]
        protected FileSystemStorageConfigurationElement FileSystemStorageConfigurationElement
        {
            get { return this[FileSystemStorageConfigurationFieldName] as FileSystemStorageConfigurationElement; }
        }

        [ConfigurationProperty(CloudStorageConfigurationFieldName)]
        protected CloudStorageConfigurationElement CloudStorageConfigurationElement
        {
            get { return this[CloudStorageConfigurationFieldName] as CloudStorageConfigurationElement; }
        }

        [ConfigurationProperty(PipelineFieldName)]
        protected PipelineSettingsConfigurationElement PipelineSettingsConfigurationElement
        {
            get { return this[PipelineFieldName] as PipelineSettingsConfigurationElement; }
        }

        public IReadOnlyCollection<IModuleConfiguration> Modules
        {
            get
            {
                if (_modules != null)
                {
                    return _modules;
                }

                // The copy is a ReadOnlyCollection of the element type. Covariance of
                // IReadOnlyCollection lets it be stored as the interface collection.
                _modules = new List<ModuleConfigurationElement>(ModuleConfigurationElementCollection.Cast<ModuleConfigurationElement>()).AsReadOnly();
                return _modules;
            }
        }

        public IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration> FileSystemMediaDownloaders
        {
            get
            {
                if (_fileSystemMediaDownloader != null)
                {
                    return _fileSystemMediaDownloader;
                }

                // Copied once, like Modules.
                _fileSystemMediaDownloader = new List<FileSystemMediaDownloaderConfigurationElement>(FileSystemMediaDownloaderConfigurationElementCollection.Cast<FileSystemMediaDownloaderConfigurationElement>()).AsReadOnly();
                return _fileSystemMediaDownloader;
            }
        }

        public IReadOnlyCollection<IHttpMediaDownloaderConfiguration> HttpMediaDownloaders
        {
            get
            {
                if (_httpMediaDownloader != null)
                {
                    return _httpMediaDownloader;
                }

                // Copied once, like Modules.
                _httpMediaDownloader = new List<HttpMediaDownloaderConfigurationElement>(HttpMediaDownloaderConfigurationElementCollection.Cast<HttpMediaDownloaderConfigurationElement>()).AsReadOnly();
                return _httpMediaDownloader;
            }
        }

        public IReadOnlyCollection<ILoggerConfiguration> Loggers
        {
            get
            {
                if (_loggers != null)
                {
                    return _loggers;
                }

                // Copied once. StorefrontLoggerFactory looks up its loggers by Name in this list.
                _loggers = new List<LoggerConfigurationElement>(LoggerConfigurationElementCollection.Cast<LoggerConfigurationElement>()).AsReadOnly();
                return _loggers;
            }
        }

        public IFileSystemStorageConfiguration FileSystemStorageConfiguration
        {
            get
            {
                if (_fileSystemStorageConfiguration != null)
                {
                    return _fileSystemStorageConfiguration;
                }

                var fileSystemStorageConfiguration = FileSystemStorageConfigurationElement;
                // An empty TemporaryFilePath means file system storage is not configured. Null is
                // returned and nothing is cached, so every call reads the element again.
                if (string.IsNullOrEmpty(fileSystemStorageConfiguration.TemporaryFilePath))
                {
                    return null;
                }

                return _fileSystemStorageConfiguration = fileSystemStorageConfiguration;
            }
        }

        public ICloudStorageConfiguration CloudStorageConfiguration
        {
            get
            {
                if (_cloudStorageConfiguration != null)
                {
                    return _cloudStorageConfiguration;
                }

                var cloudStorageConfiguration = CloudStorageConfigurationElement;
                // An empty ConnectionString means cloud storage is not configured; as with file
                // system storage, null is returned and not cached.
                if (string.IsNullOrEmpty(cloudStorageConfiguration.ConnectionString))
                {
                    return null;
                }

                return _cloudStorageConfiguration = cloudStorageConfiguration;
            }
        }

        public IPipelineSettings PipelineSettings
        {
            get
            {
                if (_pipelineSettings != null)
                {
                    return _pipelineSettings;
                }

                // Cached without any check on its contents.
                return _pipelineSettings = PipelineSettingsConfigurationElement;
            }
        }
    }
}
