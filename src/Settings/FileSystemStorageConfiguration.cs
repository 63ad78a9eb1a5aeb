namespace Prinerio.Storefront.Connector.Settings;


/// <summary>
/// Represents a configuration for file system storage.
/// </summary>
public class FileSystemStorageConfiguration : IFileSystemStorageConfiguration
{
    /// <summary>
    /// Gets or sets the path to temporary files.
    /// </summary>
    public string TemporaryFilePath { get; set; }
}
