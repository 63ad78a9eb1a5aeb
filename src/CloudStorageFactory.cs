/*
 * Turns the configured connection string into a storage account and then into a blob client.
 * Nothing is cached, so every call parses the string again.
 */
using Prinerio.Storefront.Connector.Settings;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace Prinerio.Storefront.Connector
{
	public class CloudStorageFactory : ICloudStorageFactory
	{
		private readonly ICloudStorageConfiguration _cloudStorageConfiguration;

		public CloudStorageFactory(ICloudStorageConfiguration cloudStorageConfiguration)
		{
			_cloudStorageConfiguration = cloudStorageConfiguration;
		}

		public CloudStorageAccount Create()
		{
			return CloudStorageAccount.Parse(_cloudStorageConfiguration.ConnectionString);
		}

		public CloudBlobClient CreateAndOpen()
		{
			// This builds a new account through Create, so a malformed connection string fails
			// here as well.
			return Create().CreateCloudBlobClient();
		}
	}
}
