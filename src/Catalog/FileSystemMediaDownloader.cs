/*
 * Resolves a media reference as a path under a configured folder and opens it as a MediaFile.
 * CanDownload and TryDownload both go through BuildPath, which only returns paths inside that
 * folder. CanDownload checks just that the path resolves and has an extension. TryDownload also
 * requires the file to exist and returns null otherwise.
 */
using Prinerio.Storefront.Connector.Settings;
using System;
using System.IO;

namespace Prinerio.Storefront.Connector.Catalog
{
    /// <summary>
    /// Downloads media from a configured folder in the file system
    /// </summary>
    public class FileSystemMediaDownloader : IMediaDownloader
    {
        private readonly IFileSystemMediaDownloaderConfiguration _fileSystemMediaDownloaderConfiguration;

        public FileSystemMediaDownloader(IFileSystemMediaDownloaderConfiguration fileSystemMediaDownloaderConfiguration)
        {
            if (fileSystemMediaDownloaderConfiguration == null)
                throw new ArgumentNullException("fileSystemMediaDownloaderConfiguration");

            _fileSystemMediaDownloaderConfiguration = fileSystemMediaDownloaderConfiguration;
        }

        /// <summary>
        /// Checks if it can download the specified file
        /// Only supports valid paths with an extension
        /// </summary>
        public bool CanDownload(string url)
        {
            if (url == null)
                throw new ArgumentNullException("url");

            FileInfo file = null;

            try
            {
                // Exceptions thrown while resolving the path are caught below, so malformed input
                // yields false rather than an error.
                var path = BuildPath(url);
                if (path != null)
                {
                    file = new FileInfo(path);
                }
            }
            catch (ArgumentException)
            {
                // Empty filename
            }
            catch (PathTooLongException)
            {
                // Too long path
            }
            catch (NotSupportedException)
            {
                // Invalid path format
            }

            // The file does not have to exist here, and a resolvable path whose file name has no
            // extension still returns false.
            return file != null && !String.IsNullOrEmpty(file.Extension);
        }

        /// <summary>
        /// Tries to download the specified file
        /// </summary>
        public MediaFile TryDownload(string url)
        {
            if (url == null) throw new ArgumentNullException("url");

            var fullPath = BuildPath(url);
            if (fullPath == null)
            {
                return null;
            }

            var file = new FileInfo(fullPath);

            if (!file.Exists)
            {
                return null;
            }

            // MediaFile copies the opened stream into memory and disposes it, so the file handle
            // is released before this returns.
            return new MediaFile(file.OpenRead(), file.Name);
        }

        private string BuildPath(string url)
        {
            var mediaPath = _fileSystemMediaDownloaderConfiguration.MediaPath;
            // An empty setting falls back to the process's current directory.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(mediaPath) ? "." : mediaPath);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, url));
            var separator = Path.DirectorySeparatorChar.ToString();
            var basePrefix = basePath.EndsWith(separator) ? basePath : basePath + separator;

            // Example: with base C:\media, "img\a.jpg" resolves inside the base and is returned,
            // while "..\a.jpg" resolves to C:\a.jpg, fails the prefix test and gives null. The
            // trailing separator stops a sibling such as C:\media2 from passing.
            return fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }
    }
}
