/*
 * Holds a media file in memory together with its name parts and a SHA-1 content hash. The
 * constructor takes ownership of the given stream: it copies it into a MemoryStream, disposes the
 * original, hashes the copy and rewinds it, so Stream is at position zero when the caller gets it.
 * Dispose releases the in-memory copy.
 */
using System;
using System.IO;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class MediaFile : IDisposable
    {
        public MediaFile(Stream stream, string fileNameWithExtension)
        {
            Stream = Copy(stream);
            // For "photo.large.jpg", Name is "photo.large" and Extension is ".jpg".
            Name = Path.GetFileNameWithoutExtension(fileNameWithExtension);
            Extension = Path.GetExtension(fileNameWithExtension);
            FilenameWithExtension = fileNameWithExtension;
            ContentIdentifier = GenerateFileHash(Stream);
        }

        public MemoryStream Stream { get; private set; }
        public string Name { get; private set; }
        public string Extension { get; private set; }
        public string FilenameWithExtension { get; private set; }
        public string ContentIdentifier { get; private set; }

        private static string GenerateFileHash(Stream stream)
        {
            using (var cryptoProvider = new System.Security.Cryptography.SHA1CryptoServiceProvider())
            {
                // The hash bytes become uppercase hex with no dashes, 40 characters for SHA-1.
                var hash = BitConverter.ToString(cryptoProvider.ComputeHash(stream)).Replace("-", string.Empty);
                stream.Seek(0, SeekOrigin.Begin);
                return hash;
            }
        }

        private MemoryStream Copy(Stream externalStream)
        {
            var memStream = new MemoryStream();
            using (externalStream)
            {
                externalStream.CopyTo(memStream);
                memStream.Seek(0, SeekOrigin.Begin);
            }

            return memStream;
        }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}
