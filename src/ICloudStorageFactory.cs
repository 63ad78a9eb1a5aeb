/*
 * Supplies Azure storage accounts and blob clients, registered as one container singleton.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace Prinerio.Storefront.Connector {
    public interface ICloudStorageFactory {
        CloudStorageAccount Create();
        CloudBlobClient CreateAndOpen();
    }
}
