// Stand-in for EPiServer CMS/Commerce: the one in-memory store (content, content types, relations, associations, prices, markets)
// that the stand-in's services share. A host makes one per site (see EPiServer.ServiceLocation.StandIn).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Mediachase.Commerce;
using Mediachase.Commerce.Markets;
using Mediachase.Commerce.Pricing;

namespace EPiServer
{
    public class InMemoryStore
    {
        internal const int RootPageId = 1, WasteBasketId = 2, GlobalAssetsRootId = 3, CatalogRootId = 4;

        /// <summary>
        /// One item is kept per content id, with no versions or language branches, unlike
        /// EPiServer, which stores the versions and language branches of each item.
        /// </summary>
        internal readonly Dictionary<int, IContent> Contents = new Dictionary<int, IContent>();
        internal readonly List<ContentType> ContentTypes = new List<ContentType>();
        internal readonly List<Relation> Relations = new List<Relation>();
        internal readonly List<Association> Associations = new List<Association>();
        internal readonly Dictionary<long, PriceDetailValue> Prices = new Dictionary<long, PriceDetailValue>();
        internal readonly List<IMarket> Markets = new List<IMarket>();
        private int _nextContentId = CatalogRootId + 1;
        private long _nextPriceId = 1;

        public InMemoryStore()
        {
            AddFolder(RootPageId, "Root", 0);
            AddFolder(WasteBasketId, "Recycle Bin", RootPageId);
            AddFolder(GlobalAssetsRootId, "SysGlobalAssets", RootPageId);
            AddFolder(CatalogRootId, "Catalog Root", RootPageId);
            Markets.Add(new MarketImpl(MarketId.Default) { MarketName = "DefaultMarket", DefaultCurrency = new Currency("USD"), DefaultLanguage = CultureInfo.GetCultureInfo("en") });
        }

        internal int NextContentId() => _nextContentId++;

        internal long NextPriceId() => _nextPriceId++;

        internal IContent Find(ContentReference link) =>
            !ContentReference.IsNullOrEmpty(link) && Contents.TryGetValue(link.ID, out var content) ? content : null;

        internal IEnumerable<IContent> ChildrenOf(ContentReference parent) =>
            Contents.Values.Where(x => parent.CompareToIgnoreWorkID(x.ParentLink)).OrderBy(x => x.ContentLink.ID);

        internal static string CodeOf(IContent content) => (content as NodeContent)?.Code ?? (content as EntryContentBase)?.Code;

        internal IContent FindByCode(string code) =>
            string.IsNullOrEmpty(code) ? null : Contents.Values.FirstOrDefault(x => string.Equals(CodeOf(x), code, StringComparison.OrdinalIgnoreCase));

        internal static IContent Copy(IContent content) => content is ContentData data ? (IContent)data.CreateWritableClone() : content;

        internal ContentType ContentTypeOf(Type type)
        {
            var contentType = ContentTypes.FirstOrDefault(x => x.ModelType == type);
            if (contentType == null)
            {
                contentType = new ContentType { ID = ContentTypes.Count + 1, Name = type.Name, ModelType = type };
                ContentTypes.Add(contentType);
            }
            return contentType;
        }

        // The link and its descendants, children first.
        internal List<int> Subtree(int id)
        {
            var ids = new List<int>();
            foreach (var child in Contents.Values.Where(x => x.ParentLink?.ID == id).Select(x => x.ContentLink.ID).ToList())
            {
                ids.AddRange(Subtree(child));
            }
            ids.Add(id);
            return ids;
        }

        // Removes content for good, with what hangs on it: relations, associations and the prices of its code.
        internal void Remove(IEnumerable<int> ids)
        {
            foreach (var id in ids)
            {
                var code = CodeOf(Contents[id]);
                Contents.Remove(id);
                Relations.RemoveAll(x => x.Parent.ID == id || x.Child.ID == id);
                Associations.RemoveAll(x => x.Source.ID == id || x.Target.ID == id);
                foreach (var price in Prices.Values.Where(x => code != null && string.Equals(x.CatalogKey?.CatalogEntryCode, code, StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    Prices.Remove(price.PriceValueId);
                }
            }
        }

        // Route segment from the name as EPiServer makes it when none is given: lower case, ascii, dashes; unique among siblings.
        internal string CreateRouteSegment(IContent content)
        {
            var builder = new StringBuilder();
            foreach (var c in (content.Name ?? string.Empty).Normalize(NormalizationForm.FormD).ToLowerInvariant())
            {
                if (c < 128 && char.IsLetterOrDigit(c) || c == '_' || c == '.') builder.Append(c);
                else if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark && builder.Length > 0 && builder[builder.Length - 1] != '-') builder.Append('-');
            }
            var segment = builder.ToString().Trim('-');
            segment = segment.Length == 0 ? "content" : segment;
            var siblings = new HashSet<string>(ChildrenOf(content.ParentLink).Where(x => x.ContentLink.ID != content.ContentLink?.ID)
                .Select(x => (x as ContentBase)?.RouteSegment).Where(x => x != null), StringComparer.OrdinalIgnoreCase);
            var unique = segment;
            for (var i = 1; siblings.Contains(unique); i++)
            {
                unique = segment + i;
            }
            return unique;
        }

        private void AddFolder(int id, string name, int parentId)
        {
            Contents.Add(id, new ContentFolder
            {
                ContentLink = new ContentReference(id),
                ParentLink = parentId == 0 ? ContentReference.EmptyReference : new ContentReference(parentId),
                Name = name,
                RouteSegment = name.ToLowerInvariant().Replace(' ', '-'),
                ContentGuid = Guid.NewGuid(),
                ContentTypeID = ContentTypeOf(typeof(ContentFolder)).ID,
            });
        }
    }
}
