/*
 * Stores media as files under a configured temporary folder and later reads or removes them by
 * path. UploadMedia writes the stream and returns a FileInformation whose Url is the full file
 * path, which DownloadMedia and DeleteMedia then take as their argument.
 */
using Prinerio.Storefront.Connector.Settings;
using System;
using System.IO;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class FileSystemStorage : IMediaStorage
    {
        private readonly IFileSystemStorageConfiguration _fileSystemStorageConfiguration;

        public FileSystemStorage(IFileSystemStorageConfiguration fileSystemStorageConfiguration)
        {
            if (fileSystemStorageConfiguration == null)
                throw new ArgumentNullException("fileSystemStorageConfiguration");

            _fileSystemStorageConfiguration = fileSystemStorageConfiguration;
        }

        public FileInformation UploadMedia(MediaFile mediaFile)
        {
            var fullFilePath = Path.Combine(_fileSystemStorageConfiguration.TemporaryFilePath, mediaFile.FilenameWithExtension);
            // Any missing folders are created before the write, including subfolders named inside
            // the file name.
            var directory = Path.GetDirectoryName(fullFilePath);
            if (directory != null)
            {
                Directory.CreateDirectory(directory);
            }

            // File.Create overwrites an existing file with the same name.
            using (var fileStream = File.Create(fullFilePath))
            {
                mediaFile.Stream.CopyTo(fileStream);
            }
            return new FileInformation { Name = Path.GetFileName(fullFilePath), Extension = Path.GetExtension(fullFilePath), Url = fullFilePath };
        }

        public Stream DownloadMedia(string url)
        {
            var file = new FileInfo(url);
            return file.OpenRead();
        }

        public void DeleteMedia(string url)
        {
            var file = new FileInfo(url);
            // Deleting a file that is not there does nothing.
            if (file.Exists)
                file.Delete();
        }
    }
}
