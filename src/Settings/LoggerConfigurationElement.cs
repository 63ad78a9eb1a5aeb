/*
 * Reads one logger entry from configuration: a name that keys it in its collection, a file path, a
 * level and a rolling mode. All four come back as raw strings without parsing, so the level and
 * rolling mode are interpreted wherever ILoggerConfiguration is consumed.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    using log4net.DateFormatter;
    using log4net.Layout;

    public class LoggerConfigurationElement : ConfigurationElement, ILoggerConfiguration
    {
        private const string NameFieldName = "name";
        private const string FilePathFieldName = "filePath";
        private const string LevelFieldName = "level";
        private const string RollingModeFieldName = "rollingMode";

        [ConfigurationProperty(NameFieldName)]
        public string Name
        {
            get { return this[NameFieldName] as string; }
        }

        [ConfigurationProperty(FilePathFieldName)]
        public string FilePath
        {
            get { return this[FilePathFieldName] as string; }
        }

        [ConfigurationProperty(LevelFieldName)]
        public string Level
        {
            get { return this[LevelFieldName] as string; }
        }

        [ConfigurationProperty(RollingModeFieldName)]
        public string RollingMode
        {
            get { return this[RollingModeFieldName] as string; }
        }
    }
}
