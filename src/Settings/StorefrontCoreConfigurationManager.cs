/*
 * Reads storefront settings from configuration sections under the "storefront" key and caches each
 * result in a field, so later calls skip binding it again. Simple sections are bound directly with
 * Get<T>. Module settings are built by hand by walking the modules, each module's Channels and
 * each channel's Languages. A cached value is reused only while it is non-null, and for modules
 * also non-empty.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;

namespace Prinerio.Storefront.Connector.Settings;

public class StorefrontCoreConfigurationManager<TConfiguration> : Common.Settings.StorefrontCoreCommonConfigurationManager<TConfiguration>, IStorefrontConfigurationManager
    where TConfiguration : class, IStorefrontConfiguration
{
    private readonly IConfiguration _configuration;

    private PipelineSettings _pipelineSettings;
    private ICloudStorageConfiguration _cloudStorageConfiguration;
    private IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration> _fileSystemMediaDownloaderConfigurations;
    private IFileSystemStorageConfiguration _fileSystemStorageConfiguration;
    private IReadOnlyCollection<IHttpMediaDownloaderConfiguration> _httpMediaDownloaderConfiguration;
    private IReadOnlyCollection<ILoggerConfiguration> _loggerConfigurations;
    private IList<IModuleConfiguration> _moduleConfiguration;

    public StorefrontCoreConfigurationManager(IConfiguration configuration)
        : base(configuration)
    {
        _configuration = configuration;
    }

    public ICloudStorageConfiguration GetCloudStorageConfiguration()
    {
        // Get<T> returns null when the section is missing, so the ?? cache stays empty and the
        // next call binds the section again.
        return _cloudStorageConfiguration ?? (_cloudStorageConfiguration = _configuration.GetSection("storefront:cloudStorage").Get<CloudStorageConfiguration>());
    }

    public IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration> GetFileSystemMediaDownloaderConfigurations()
    {
        // Binds the section's children as a list, and List<T> satisfies the read-only collection
        // return type.
        return _fileSystemMediaDownloaderConfigurations ?? (_fileSystemMediaDownloaderConfigurations = _configuration.GetSection("storefront:fileSystemMediaDownloader").Get<List<FileSystemMediaDownloaderConfiguration>>());
    }

    public IFileSystemStorageConfiguration GetFileSystemStorageConfiguration()
    {
        return _fileSystemStorageConfiguration ?? (_fileSystemStorageConfiguration = _configuration.GetSection("storefront:fileSystemStorage").Get<FileSystemStorageConfiguration>());
    }

    public IReadOnlyCollection<IHttpMediaDownloaderConfiguration> GetHttpMediaDownloaderConfigurations()
    {
        return _httpMediaDownloaderConfiguration ?? (_httpMediaDownloaderConfiguration = _configuration.GetSection("storefront:httpMediaDownloader").Get<List<HttpMediaDownloaderConfiguration>>());
    }

    public IReadOnlyCollection<ILoggerConfiguration> GetLoggerConfigurations()
    {
        return _loggerConfigurations ?? (_loggerConfigurations = _configuration.GetSection("storefront:loggers").Get<List<LoggerConfiguration>>());
    }

    public IReadOnlyCollection<IModuleConfiguration> GetModuleConfigurations()
    {
        // An empty cached list counts as not loaded, so a configuration with no modules is rebuilt
        // on every call.
        if (_moduleConfiguration != null && _moduleConfiguration.Any())
        {
            return (IReadOnlyCollection<IModuleConfiguration>)_moduleConfiguration;
        }

        _moduleConfiguration = new List<IModuleConfiguration>();
        // Children are read in configuration order, so Channels keeps that order, and
        // StorefrontRunner processes the channels in it.
        var modules = _configuration.GetSection("storefront:module").GetChildren();
        foreach (var module in modules)
        {
            var channelsList = new List<IChannelConfiguration>();
            var channels = module.GetSection("Channels").GetChildren();
            foreach (var channel in channels)
            {
                var languagesList = new List<LanguageConfiguration>();
                var languages = channel.GetSection("Languages").GetChildren();
                foreach (var language in languages)
                {
                    // A language entry with no Name still produces an entry, with Name left null.
                    languagesList.Add(new LanguageConfiguration
                    {
                        Name = language.GetValue<string>("Name"),
                    });
                }

                // StoreId is later placed in the import context for every pass run on this
                // channel.
                channelsList.Add(new ChannelConfiguration
                {
                    StoreId = channel.GetValue<string>("StoreId"),
                    Languages = languagesList,
                });
            }

            _moduleConfiguration.Add(new ModuleConfiguration
            {
                Group = module.GetValue<string>("Group"),
                Name = module.GetValue<string>("Name"),
                Channels = channelsList,
            });
        }

        // The cast succeeds because List<T> implements IReadOnlyCollection<T>.
        return (IReadOnlyCollection<IModuleConfiguration>)_moduleConfiguration;
    }

    public IPipelineSettings GetPipelineSettings()
    {
        return _pipelineSettings ?? (_pipelineSettings = _configuration.GetSection("storefront:pipelineSettings").Get<PipelineSettings>());
    }
}
