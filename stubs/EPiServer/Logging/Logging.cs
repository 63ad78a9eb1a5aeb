// Stand-in for EPiServer Logging: LogManager hands each named logger on to log4net's logger of the same name,
// so the appenders configured on that log4net logger receive the lines.
using System;
using System.Globalization;
using Log4netLevel = log4net.Core.Level;

namespace EPiServer.Logging
{
    public enum Level
    {
        Trace,
        Debug,
        Information,
        Warning,
        Error,
        Critical,
    }

    public interface ILogger
    {
        bool IsEnabled(Level level);

        /// <summary>
        /// EPiServer's ILogger declares a generic Log that takes a state, an exception, a formatter
        /// and a boundary type; this stub takes the finished message instead.
        /// </summary>
        void Log(Level level, string message, Exception exception);
    }

    public interface ILogManager
    {
        ILogger GetLogger(string name);
    }

    public static class LogManager
    {
        public static ILogManager Instance { get; } = new Log4netLogManager();

        public static ILogger GetLogger(string name) => Instance.GetLogger(name);

        public static ILogger GetLogger(Type type) => Instance.GetLogger(type.FullName);
    }

    internal class Log4netLogManager : ILogManager
    {
        // EPiServer configures log4net as the site starts: without it log4net drops every line.
        public ILogger GetLogger(string name)
        {
            log4net.LogManager.GetRepository(typeof(Log4netLogManager).Assembly).Configured = true;
            return new Log4netLogger(log4net.LogManager.GetLogger(typeof(Log4netLogManager).Assembly, name));
        }
    }

    internal class Log4netLogger : ILogger
    {
        private readonly log4net.ILog _log;

        public Log4netLogger(log4net.ILog log)
        {
            _log = log;
        }

        public bool IsEnabled(Level level) => _log.Logger.IsEnabledFor(Map(level));

        public void Log(Level level, string message, Exception exception) => _log.Logger.Log(typeof(Log4netLogger), Map(level), message, exception);

        private static Log4netLevel Map(Level level)
        {
            switch (level)
            {
                case Level.Trace: return Log4netLevel.Trace;
                case Level.Debug: return Log4netLevel.Debug;
                case Level.Information: return Log4netLevel.Info;
                case Level.Warning: return Log4netLevel.Warn;
                case Level.Error: return Log4netLevel.Error;
                default: return Log4netLevel.Critical;
            }
        }
    }

    public static class LoggerExtensions
    {
        public static void Log(this ILogger logger, Level level, string message) => logger.Log(level, message, null);

        public static void Trace(this ILogger logger, string message) => logger.Log(Level.Trace, message, null);

        public static void Trace(this ILogger logger, string message, Exception exception) => logger.Log(Level.Trace, message, exception);

        public static void Trace(this ILogger logger, string format, params object[] args) => logger.Log(Level.Trace, Format(format, args), null);

        public static void Debug(this ILogger logger, string message) => logger.Log(Level.Debug, message, null);

        public static void Debug(this ILogger logger, string message, Exception exception) => logger.Log(Level.Debug, message, exception);

        public static void Debug(this ILogger logger, string format, params object[] args) => logger.Log(Level.Debug, Format(format, args), null);

        public static void Information(this ILogger logger, string message) => logger.Log(Level.Information, message, null);

        public static void Information(this ILogger logger, string message, Exception exception) => logger.Log(Level.Information, message, exception);

        public static void Information(this ILogger logger, string format, params object[] args) => logger.Log(Level.Information, Format(format, args), null);

        public static void Warning(this ILogger logger, string message) => logger.Log(Level.Warning, message, null);

        public static void Warning(this ILogger logger, string message, Exception exception) => logger.Log(Level.Warning, message, exception);

        public static void Warning(this ILogger logger, string format, params object[] args) => logger.Log(Level.Warning, Format(format, args), null);

        public static void Error(this ILogger logger, string message) => logger.Log(Level.Error, message, null);

        public static void Error(this ILogger logger, string message, Exception exception) => logger.Log(Level.Error, message, exception);

        public static void Error(this ILogger logger, string format, params object[] args) => logger.Log(Level.Error, Format(format, args), null);

        public static void Critical(this ILogger logger, string message) => logger.Log(Level.Critical, message, null);

        public static void Critical(this ILogger logger, string message, Exception exception) => logger.Log(Level.Critical, message, exception);

        public static void Critical(this ILogger logger, string format, params object[] args) => logger.Log(Level.Critical, Format(format, args), null);

        private static string Format(string format, object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
    }
}
