/*
 * Stores media files as block blobs in one Azure container, named by configuration, and reads or
 * deletes them by blob name. An upload is skipped when the content identifier stored in the blob's
 * metadata already equals the file's identifier, so unchanged files are not sent again. Blob names
 * combine the store id and the file name.
 */
using System;
using System.Globalization;
using System.IO;
using Prinerio.Storefront.Connector.Settings;
using Microsoft.WindowsAzure.Storage.Blob;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CloudStorage : IMediaStorage
    {
        private const string ContentIdentifierKey = "contentIdentifier";
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly CloudBlobContainer _container;

        public CloudStorage(
            ICloudStorageFactory cloudStorageFactory,
            IChannelConfiguration channelConfiguration,
            ICloudStorageConfiguration cloudStorageConfiguration)
        {
            if (cloudStorageFactory == null)
            {
                throw new ArgumentNullException("cloudStorageFactory");
            }

            if (channelConfiguration == null)
            {
                throw new ArgumentNullException("channelConfiguration");
            }

            if (cloudStorageConfiguration == null)
            {
                throw new ArgumentNullException("cloudStorageConfiguration");
            }

            // Constructing the storage contacts the service, because the container is created here
            // if it does not exist yet.
            var blobClient = cloudStorageFactory.CreateAndOpen();

            _channelConfiguration = channelConfiguration;
            _container = blobClient.GetContainerReference(cloudStorageConfiguration.ContainerName);
            _container.CreateIfNotExists();
        }

        public FileInformation UploadMedia(MediaFile mediaFile)
        {
            // Path.Combine uses the platform separator, so store 12 and photo.jpg give
            // 12\photo.jpg on Windows; this blob name, not a full URL, is returned as Url and is
            // what DownloadMedia and DeleteMedia take back.
            var url = Path.Combine(_channelConfiguration.StoreId.ToString(CultureInfo.InvariantCulture), mediaFile.FilenameWithExtension);

            var blob = GetInitializedBlob(url);

            if (HasDifference(blob, mediaFile))
            {
                UpdateBlob(blob, mediaFile);
            }

            return new FileInformation
                {
                    Extension = mediaFile.Extension, 
                    Name = mediaFile.FilenameWithExtension,
                    Url = url
                };
        }

        private void UpdateBlob(CloudBlockBlob blob, MediaFile mediaFile)
        {
            // The identifier is set before the upload so the metadata matches the new content, and
            // SetMetadata then writes it to the service.
            blob.Metadata[ContentIdentifierKey] = mediaFile.ContentIdentifier;

            blob.UploadFromStream(mediaFile.Stream);
            blob.SetMetadata();
        }

        private bool HasDifference(CloudBlockBlob blob, MediaFile mediaFile)
        {
            return blob.Metadata[ContentIdentifierKey] != mediaFile.ContentIdentifier;
        }

        /// <summary>
        /// Loads the current metadata of an existing blob and adds an empty identifier when none is
        /// stored, so the indexer read in HasDifference always finds the key and a new blob differs
        /// from any non-empty identifier.
        /// </summary>
        private CloudBlockBlob GetInitializedBlob(string url)
        {
            var blob = _container.GetBlockBlobReference(url);

            if (blob.Exists())
            {
                blob.FetchAttributes();
            }

            if (!blob.Metadata.ContainsKey(ContentIdentifierKey))
            {
                blob.Metadata.Add(ContentIdentifierKey, string.Empty);
            }

            return blob;
        }

        /// <summary>
        /// The whole blob is buffered in memory and rewound to the start; the caller owns the
        /// returned stream.
        /// </summary>
        public Stream DownloadMedia(string url)
        {
            var blob = _container.GetBlockBlobReference(url);
            var stream = new MemoryStream();
            blob.DownloadToStream(stream);
            stream.Position = 0;
            return stream;
        }

        public void DeleteMedia(string url)
        {
            var blob = _container.GetBlockBlobReference(url);

            // Deleting a blob that does not exist does nothing.
            if (blob.Exists())
            {
                blob.Delete();
            }
        }
    }
}
