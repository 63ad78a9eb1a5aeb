// Stand-in for EPiServer Framework: blobs, kept in memory by the blob factory that created them.
using System;
using System.Collections.Generic;
using System.IO;

namespace EPiServer.Framework.Blobs
{
    public class Blob
    {
        /// <summary>
        /// The bytes live only in this object and are lost with it, whereas EPiServer's default
        /// blob provider writes blob data to files.
        /// </summary>
        private byte[] _data = new byte[0];

        public Blob(Uri id)
        {
            ID = id;
        }

        public Uri ID { get; }

        public virtual void Write(Stream data)
        {
            using (var buffer = new MemoryStream())
            {
                data.CopyTo(buffer);
                _data = buffer.ToArray();
            }
        }

        public virtual Stream OpenRead() => new MemoryStream(_data, false);
    }

    public interface IBlobFactory
    {
        Blob CreateBlob(Uri container, string extension);

        Blob GetBlob(Uri id);
    }

    public class BlobFactory : IBlobFactory
    {
        private readonly Dictionary<Uri, Blob> _blobs = new Dictionary<Uri, Blob>();

        public virtual Blob CreateBlob(Uri container, string extension)
        {
            var extensionWithDot = string.IsNullOrEmpty(extension) || extension.StartsWith(".") ? extension : "." + extension;
            var blob = new Blob(new Uri(container.ToString().TrimEnd('/') + "/" + Guid.NewGuid().ToString("N") + extensionWithDot));
            lock (_blobs)
            {
                _blobs.Add(blob.ID, blob);
            }
            return blob;
        }

        /// <summary>The blob with this id, or null.</summary>
        public virtual Blob GetBlob(Uri id)
        {
            lock (_blobs)
            {
                return _blobs.TryGetValue(id, out var blob) ? blob : null;
            }
        }
    }
}
