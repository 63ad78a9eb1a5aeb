/*
 * Builds two named loggers, a profiling report logger and a progress logger, each writing through
 * log4net to its own rolling file, and returns them as EPiServer loggers. Each logger is set up on
 * first property access and cached. Its settings are the ILoggerConfiguration whose Name matches,
 * ignoring case. Subclasses can override the two Configure methods to change how either logger is
 * built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prinerio.Storefront.Connector.Settings;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using EPiServerLogger = EPiServer.Logging.ILogger;
using Log4netLogger = log4net.ILog;


namespace Prinerio.Storefront.Connector.Logging
{
    public class StorefrontLoggerFactory : IStorefrontLoggerFactory
    {
        protected const string ProfilingReportLoggerName = "ProfilingReport";
        protected const string ProgressLoggerName = "Progress";

        private readonly IReadOnlyCollection<ILoggerConfiguration> _loggerConfigurations;
        private EPiServerLogger _profilingReportLogger;
        private EPiServerLogger _progressLogger;

        public StorefrontLoggerFactory(IReadOnlyCollection<ILoggerConfiguration> loggerConfigurations)
        {
            if (loggerConfigurations == null)
            {
                throw new ArgumentNullException("loggerConfigurations");
            }

            _loggerConfigurations = loggerConfigurations;
        }

        public EPiServerLogger ProfilingReportLogger
        {
            get
            {
                if (_profilingReportLogger == null)
                {
                    // First throws if no configuration named "ProfilingReport" exists. The field
                    // then stays null, so the next access tries again.
                    var loggerConfiguration = _loggerConfigurations.First(x => x.Name.Equals(ProfilingReportLoggerName, StringComparison.OrdinalIgnoreCase));
                    _profilingReportLogger = ConfigureProfilingReportLogger(loggerConfiguration);
                }

                return _profilingReportLogger;
            }
        }

        public EPiServerLogger ProgressLogger
        {
            get
            {
                if (_progressLogger == null)
                {
                    // Same lookup, for the configuration named "Progress".
                    var loggerConfiguration = _loggerConfigurations.First(x => x.Name.Equals(ProgressLoggerName, StringComparison.OrdinalIgnoreCase));
                    _progressLogger = ConfigureProgressLogger(loggerConfiguration);
                }

                return _progressLogger;
            }
        }

        protected virtual EPiServerLogger ConfigureProfilingReportLogger(ILoggerConfiguration loggerConfiguration)
        {
            return ConfigureLogger(ProfilingReportLoggerName, loggerConfiguration);
        }

        protected virtual EPiServerLogger ConfigureProgressLogger(ILoggerConfiguration loggerConfiguration)
        {
            return ConfigureLogger(ProgressLoggerName, loggerConfiguration);
        }

        private EPiServerLogger ConfigureLogger(string name, ILoggerConfiguration loggerConfiguration)
        {
            var log4netLogger = (log4net.Repository.Hierarchy.Logger)log4net.LogManager.GetLogger(name).Logger;
            // This repository is used only for its level map, to turn the configured level name
            // into a log4net Level.
            var log4netRepository = LoggerManager.GetAllRepositories().First();
            // RollingMode is parsed from the config string, ignoring case; a name that is not a
            // RollingMode value makes Enum.Parse throw.
            var rollingMode = (RollingFileAppender.RollingMode)Enum.Parse(typeof(RollingFileAppender.RollingMode), loggerConfiguration.RollingMode, true);
            // Each line has the date, the thread, the level padded to five characters, the "job"
            // property and the message.
            var log4netLayout = new PatternLayout { ConversionPattern = "%date [%thread] %-5level %P{job} - %message%newline" };
            log4netLayout.ActivateOptions();

            // Appends to the file named by FilePath, rolling at 1GB and keeping up to 10 backups.
            // With date-based rolling, DatePattern sets the rolled file suffix.
            var log4netAppender = new RollingFileAppender
            {
                Name = name + "Appender",
                AppendToFile = true,
                File = loggerConfiguration.FilePath,
                Layout = log4netLayout,
                MaxSizeRollBackups = 10,
                MaximumFileSize = "1GB",
                RollingStyle = rollingMode,
                StaticLogFileName = true,
                DatePattern = "yyyyMMdd'.log'"
            };
            // ActivateOptions must run after all properties are set and before the appender is
            // attached, so it starts with these settings.
            log4netAppender.ActivateOptions();
            log4netLogger.AddAppender(log4netAppender);
            log4netLogger.Level = log4netRepository.LevelMap[loggerConfiguration.Level];

            // Returns EPiServer's logger under the same name the log4net logger was just
            // configured with.
            return EPiServer.Logging.LogManager.Instance.GetLogger(name);
        }
    }
}
