/*
 * Holds the paging size bound from the pipeline settings section.
 */
namespace Prinerio.Storefront.Connector.Settings;

public class PipelineSettings : IPipelineSettings
{
    public int PagingSize { get; set; }
}
