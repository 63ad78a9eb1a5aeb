/*
 * Downloads media over HTTP or HTTPS into memory and wraps it as a MediaFile named after the last
 * URL segment. CanDownload accepts only absolute http or https URLs whose text ends in an
 * extension. TryDownload fetches the whole response body, logs web errors to the profiling report
 * logger, and returns null instead of throwing.
 */
using System;
using Prinerio.Storefront.Connector.Logging;
using EPiServer.Logging;
using System.IO;
using System.Net;

namespace Prinerio.Storefront.Connector.Catalog
{
    /// <summary>
    /// Downloads media via HTTP or HTTPS
    /// </summary>
    public class HttpMediaDownloader : IMediaDownloader
    {
        private readonly ILogger _logger;

        public HttpMediaDownloader(IStorefrontLoggerFactory storefrontLoggerFactory)
        {
            _logger = storefrontLoggerFactory.ProfilingReportLogger;
        }

        /// <summary>
        /// Checks if it can download the specified url
        /// Only supports HTTP, HTTPS and a valid extension
        /// </summary>
        public bool CanDownload(string url)
        {
            if (url == null) throw new ArgumentNullException("url");

            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    // The extension is taken from the whole URL string, so a URL ending in
                    // /img/a.jpg gives ".jpg" and passes, while one ending in /img/ fails.
                    return !string.IsNullOrEmpty(Path.GetExtension(url));
                }
            }

            return false;
        }

        /// <summary>
        /// Tries to download the specified file
        /// </summary>
        public MediaFile TryDownload(string url)
        {
            if (url == null) throw new ArgumentNullException("url");

            MemoryStream stream;
            try
            {
                using (var client = new WebClient())
                {
                    // The full body is buffered in memory before the MediaFile is built.
                    stream = new MemoryStream(client.DownloadData(url));
                }
            }
            catch (WebException exception)
            {
                var logMessage = string.Format("Could not download media with url {0}", url);
                var webResponse = exception.Response as HttpWebResponse;
                // Only protocol errors carry an HTTP response, so for timeouts or name resolution
                // failures it is null and the message has no status code.
                if (webResponse?.StatusCode != null)
                {
                    logMessage += string.Format(" got status code: {0}", webResponse.StatusCode);
                }
                _logger.Error(logMessage, exception);
                return null;
            }

            return new MediaFile(stream, Path.GetFileName(url));
        }
    }
}
