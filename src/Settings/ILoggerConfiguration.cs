/*
 * Configures a named logger by file path, level and rolling mode, all as strings.
 */
namespace Prinerio.Storefront.Connector.Settings
{
	public interface ILoggerConfiguration
	{
		string Name { get; }
		string FilePath { get; }
		string Level { get; }
		string RollingMode { get; }
	}
}
