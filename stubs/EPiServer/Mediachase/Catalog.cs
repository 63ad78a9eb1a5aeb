// Stand-in for Mediachase (EPiServer) Commerce: ReferenceConverter (catalog content by code, root link) and CatalogKey.
// Here a catalog object id is the content id itself.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;

namespace Mediachase.Commerce.Catalog
{
    public enum CatalogContentType
    {
        Root,
        Catalog,
        CatalogNode,
        CatalogEntry,
    }

    public sealed class CatalogKey : IEquatable<CatalogKey>
    {
        public CatalogKey(string catalogEntryCode)
        {
            CatalogEntryCode = catalogEntryCode ?? throw new ArgumentNullException(nameof(catalogEntryCode));
        }

        public string CatalogEntryCode { get; }

        public bool Equals(CatalogKey other) => !(other is null) && string.Equals(CatalogEntryCode, other.CatalogEntryCode, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as CatalogKey);

        public override int GetHashCode() => CatalogEntryCode.ToUpperInvariant().GetHashCode();

        public override string ToString() => CatalogEntryCode;
    }

    public class ReferenceConverter
    {
        private readonly InMemoryStore _store;

        public ReferenceConverter(InMemoryStore store)
        {
            _store = store ?? throw new ArgumentNullException(nameof(store));
        }

        public virtual ContentReference GetRootLink() => new ContentReference(InMemoryStore.CatalogRootId);

        /// <summary>The link of the node or entry with this code (codes compare case-insensitively), or the empty reference.</summary>
        public virtual ContentReference GetContentLink(string code)
        {
            lock (_store)
            {
                return _store.FindByCode(code)?.ContentLink ?? ContentReference.EmptyReference;
            }
        }

        public virtual ContentReference GetContentLink(int objectId, CatalogContentType contentType, int versionId) =>
            objectId == 0 ? ContentReference.EmptyReference : new ContentReference(objectId, versionId);

        /// <summary>The links of the codes that exist.</summary>
        public virtual IDictionary<string, ContentReference> GetContentLinks(IEnumerable<string> codes)
        {
            var links = new Dictionary<string, ContentReference>(StringComparer.OrdinalIgnoreCase);
            foreach (var code in codes.Where(x => !string.IsNullOrEmpty(x)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var link = GetContentLink(code);
                if (!ContentReference.IsNullOrEmpty(link))
                {
                    links.Add(code, link);
                }
            }
            return links;
        }

        public virtual string GetCode(ContentReference contentLink)
        {
            lock (_store)
            {
                return InMemoryStore.CodeOf(_store.Find(contentLink));
            }
        }

        public virtual int GetObjectId(ContentReference contentLink) => contentLink.ID;

        public virtual CatalogContentType GetContentType(ContentReference contentLink)
        {
            lock (_store)
            {
                var content = _store.Find(contentLink);
                // Content that is not stored and content outside the catalog both give Root here.
                // EPiServer reads the type from the link's id alone.
                return content is EntryContentBase ? CatalogContentType.CatalogEntry
                    : content is NodeContent ? CatalogContentType.CatalogNode
                    : content is CatalogContent ? CatalogContentType.Catalog
                    : CatalogContentType.Root;
            }
        }
    }
}
