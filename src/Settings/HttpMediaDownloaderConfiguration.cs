/*
 * Holds a named HTTP media source: its base URL and store id.
 */
namespace Prinerio.Storefront.Connector.Settings;

public class HttpMediaDownloaderConfiguration : IHttpMediaDownloaderConfiguration
{
    public string Name { get; set; }

    public string BaseUrl { get; set; }

    public string StoreId { get; set; }
}
