/*
 * Checks that StorefrontConfigurationManager reads a "storefront" section from an XML
 * configuration file through System.Configuration. The test writes ConfigFile to a temporary file,
 * opens it as a mapped exe configuration and checks each getter against the XML.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Prinerio.Storefront.Connector.Settings;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Settings
{
    public class SettingsTests
    {
        /// <summary>
        /// The configSections entry maps the storefront element to its section class by type and
        /// assembly name. Collections are written as add elements, whose attributes supply the
        /// values asserted below.
        /// </summary>
        private const string ConfigFile = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <section name=""storefront"" type=""Prinerio.Storefront.Connector.Settings.StorefrontConfigurationSection, Prinerio.Storefront.Connector"" />
  </configSections>
  <storefront>
    <modules>
      <add name=""Catalog"" group=""shop"">
        <channels>
          <add storeId=""store1"">
            <languages>
              <add name=""en"" />
              <add name=""sv"" />
            </languages>
          </add>
        </channels>
      </add>
    </modules>
    <fileSystemMediaDownloader>
      <add name=""files"" mediaPath=""/media"" storeId=""store1"" />
    </fileSystemMediaDownloader>
    <loggers>
      <add name=""ProfilingReport"" filePath=""logs/profiling.log"" level=""INFO"" rollingMode=""Date"" />
      <add name=""Progress"" filePath=""logs/progress.log"" level=""DEBUG"" rollingMode=""Size"" />
    </loggers>
    <fileSystemStorage temporaryFilePath=""/tmp/storefront"" />
    <pipelineSettings pagingSize=""50"" />
    <databaseStagingSettings connectionString=""Server=.;Database=Staging"" readingChunkSize=""100"" commandTimeout=""60"" />
    <moduleSetRepositorySettings connectionString=""Server=.;Database=Staging"" />
  </storefront>
</configuration>";

        [Fact]
        public void WebConfigSectionIsReadThroughTheConfigurationManager()
        {
            // GetTempFileName creates an empty file and returns its path, and its contents are
            // then replaced with the XML.
            var path = Path.GetTempFileName();
            File.WriteAllText(path, ConfigFile);
            // A mapped exe configuration loads this file rather than the running process's own
            // config. ConfigurationUserLevel.None means no user-level file is merged in.
            var configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None);
            var manager = new StorefrontConfigurationManager<IStorefrontConfiguration>(configuration);

            var module = manager.GetModuleConfigurations().Single();
            Assert.Equal(("Catalog", "shop"), (module.Name, module.Group));
            var channel = module.Channels.Single();
            Assert.Equal("store1", channel.StoreId);
            Assert.Equal(new[] { "en", "sv" }, channel.Languages.Select(x => x.Name));
            Assert.Equal(50, manager.GetPipelineSettings().PagingSize);
            // Loggers come back in their XML order, each formatted here as Name:Level:RollingMode.
            Assert.Equal(new[] { "ProfilingReport:INFO:Date", "Progress:DEBUG:Size" },
                manager.GetLoggerConfigurations().Select(x => x.Name + ":" + x.Level + ":" + x.RollingMode));
            Assert.Equal("/media", manager.GetFileSystemMediaDownloaderConfigurations().Single().MediaPath);
            Assert.Equal("/tmp/storefront", manager.GetFileSystemStorageConfiguration().TemporaryFilePath);
            // The XML has no cloud storage element, so the getter returns null.
            Assert.Null(manager.GetCloudStorageConfiguration());
            var staging = manager.GetDatabaseStagingSettings();
            Assert.Equal(("Server=.;Database=Staging", 100, 60), (staging.ConnectionString, staging.ReadingChunkSize, staging.CommandTimeout));
            // moduleSetRepositorySettings sets only connectionString, so its missing
            // commandTimeout reads as null, unlike the staging settings, which set 60.
            Assert.Null(manager.GetModuleSetRepositorySettings().CommandTimeout);
            File.Delete(path);
        }
    }
}
