/*
 * Holds the paging size setting for the pipeline.
 */
namespace Prinerio.Storefront.Connector.Settings
{
	public interface IPipelineSettings
	{
		int PagingSize { get; }
	}
}
