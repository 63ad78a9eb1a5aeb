/*
 * Holds one named logger's file path, level and rolling mode as strings.
 */
namespace Prinerio.Storefront.Connector.Settings;

public class LoggerConfiguration : ILoggerConfiguration
{
    public string Name { get; set; }

    public string FilePath { get; set; }

    public string Level { get; set; }

    public string RollingMode { get; set; }
}
