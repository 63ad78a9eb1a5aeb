/*
 * Holds a named file-system media source: its media path and store id.
 */
namespace Prinerio.Storefront.Connector.Settings;

public class FileSystemMediaDownloaderConfiguration : IFileSystemMediaDownloaderConfiguration
{
    public string Name { get; set; }

    public string MediaPath { get; set; }

    public string StoreId { get; set; }
}
