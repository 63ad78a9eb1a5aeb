/*
 * Gives the path used for temporary files in file system storage.
 */
namespace Prinerio.Storefront.Connector.Settings
{
    public interface IFileSystemStorageConfiguration
    {
        string TemporaryFilePath { get; }
    }
}
