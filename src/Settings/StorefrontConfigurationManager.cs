/*
 * Gives typed access to the "storefront" section of a loaded configuration: modules, media
 * downloaders, loggers, storage, pipeline, staging and module-set settings. The constructor looks
 * up the section once and throws if it is missing or is not an IStorefrontConfiguration, so every
 * getter can assume the section exists. Most getters read their section property on the first
 * call, keep the result in a field and return that field afterwards. The staging API settings are
 * read from the section on every call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Prinerio.Storefront.Connector.Settings
{
    /// <summary>
    /// Reads settings from the configuration file.
    /// </summary>
    public class StorefrontConfigurationManager : IStorefrontConfigurationManager
    {
        /// <summary>
        /// Key passed to GetSection; it must match the name of the section element in the
        /// configuration file.
        /// </summary>
        private const string SectionName = "storefront";
        private readonly IStorefrontConfiguration _section;
        /// <summary>
        /// These cache fields start null and are filled by their getters. A null from the section
        /// is not cached, so the getter reads the section again on the next call.
        /// </summary>
        private IReadOnlyCollection<IModuleConfiguration> _modules;
        private IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration> _fileSystemMediaDownloaders;
        private IReadOnlyCollection<IHttpMediaDownloaderConfiguration> _httpMediaDownloaders;
        private IReadOnlyCollection<ILoggerConfiguration> _loggers;
        private IFileSystemStorageConfiguration _fileSystemStorageConfiguration;
        private ICloudStorageConfiguration _cloudStorageConfiguration;
        private IPipelineSettings _pipelineSettings;
        private IDatabaseStagingSettings _databaseStagingSettings;
        private IModuleSetRepositorySettings _moduleSetRepositorySettings;

        public StorefrontConfigurationManager(Configuration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            // The as-cast yields null both when the section is absent and when its handler type
            // does not implement IStorefrontConfiguration, and both cases end in the exception
            // below.
            this._section = configuration.GetSection(SectionName) as IStorefrontConfiguration;

            if (this._section == null)
            {
                throw new NotSupportedException("Could not find a configuration section for storefront");
            }
        }

        public IReadOnlyCollection<IModuleConfiguration> GetModuleConfigurations()
        {
            // The first call stores the section's collection in the field, and later calls return
            // that same stored instance.
            return this._modules ?? (this._modules = this._section.Modules);
        }

        public IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration> GetFileSystemMediaDownloaderConfigurations()
        {
            return this._fileSystemMediaDownloaders ?? (this._fileSystemMediaDownloaders = this._section.FileSystemMediaDownloaders);
        }

        public IReadOnlyCollection<IHttpMediaDownloaderConfiguration> GetHttpMediaDownloaderConfigurations()
        {
            return this._httpMediaDownloaders ?? (this._httpMediaDownloaders = this._section.HttpMediaDownloaders);
        }

        public IReadOnlyCollection<ILoggerConfiguration> GetLoggerConfigurations()
        {
            return this._loggers ?? (this._loggers = this._section.Loggers);
        }

        public IFileSystemStorageConfiguration GetFileSystemStorageConfiguration()
        {
            return this._fileSystemStorageConfiguration ?? (this._fileSystemStorageConfiguration = this._section.FileSystemStorageConfiguration);
        }

        public ICloudStorageConfiguration GetCloudStorageConfiguration()
        {
            return this._cloudStorageConfiguration ?? (this._cloudStorageConfiguration = this._section.CloudStorageConfiguration);
        }

        public IPipelineSettings GetPipelineSettings()
        {
            return this._pipelineSettings ?? (this._pipelineSettings = this._section.PipelineSettings);
        }

        public IDatabaseStagingSettings GetDatabaseStagingSettings()
        {
            return this._databaseStagingSettings ?? (this._databaseStagingSettings = this._section.DatabaseStagingSettings);
        }

        public IModuleSetRepositorySettings GetModuleSetRepositorySettings()
        {
            return this._moduleSetRepositorySettings ?? (this._moduleSetRepositorySettings = this._section.ModuleSetRepositorySettings);
        }

        public Common.Settings.IStagingApiSettings GetStagingApiSettings()
        {
            // Unlike the other getters, this one reads the section on each call and does not cache
            // the result.
            return this._section.StagingApiSettings;
        }
    }
}
