/*
 * Reads the connector configuration section by section and extends the common configuration
 * manager. It covers modules, file system and HTTP media downloaders, loggers, file system and
 * cloud storage, and pipeline settings. Its seven getters match the seven properties of
 * IStorefrontConfiguration one for one.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Settings;

namespace Prinerio.Storefront.Connector.Settings
{
	public interface IStorefrontConfigurationManager : IStorefrontCommonConfigurationManager
	{
		IReadOnlyCollection<IModuleConfiguration> GetModuleConfigurations();
		IReadOnlyCollection<IFileSystemMediaDownloaderConfiguration> GetFileSystemMediaDownloaderConfigurations();
		IReadOnlyCollection<IHttpMediaDownloaderConfiguration> GetHttpMediaDownloaderConfigurations();
		IReadOnlyCollection<ILoggerConfiguration> GetLoggerConfigurations();
		IFileSystemStorageConfiguration GetFileSystemStorageConfiguration();
		ICloudStorageConfiguration GetCloudStorageConfiguration();
		IPipelineSettings GetPipelineSettings();
	}
}
