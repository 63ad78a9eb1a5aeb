/*
 * Names one language; channels hold a collection of these.
 */
namespace Prinerio.Storefront.Connector.Settings
{
	public interface ILanguageConfiguration
	{
		string Name { get; }
	}
}
