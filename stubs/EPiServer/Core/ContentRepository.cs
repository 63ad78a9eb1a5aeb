// Stand-in for EPiServer CMS: IContentLoader / IContentRepository over the in-memory store.
// One language branch per item: the language arguments are accepted and do not select branches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace EPiServer
{
    public interface IContentLoader
    {
        T Get<T>(ContentReference contentLink) where T : IContentData;

        T Get<T>(ContentReference contentLink, CultureInfo language) where T : IContentData;

        bool TryGet<T>(ContentReference contentLink, out T content) where T : IContentData;

        IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContentData;

        IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language) where T : IContentData;

        IEnumerable<T> GetChildren<T>(ContentReference contentLink, ILanguageSelector selector) where T : IContentData;

        IEnumerable<ContentReference> GetDescendents(ContentReference contentLink);

        IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, CultureInfo language);
    }

    public interface IContentRepository : IContentLoader
    {
        T GetDefault<T>(ContentReference parentLink) where T : IContentData;

        T GetDefault<T>(ContentReference parentLink, CultureInfo language) where T : IContentData;

        T GetDefault<T>(ContentReference parentLink, int contentTypeID) where T : IContentData;

        T GetDefault<T>(ContentReference parentLink, int contentTypeID, CultureInfo language) where T : IContentData;

        ContentReference Save(IContent content, SaveAction action);

        ContentReference Save(IContent content, SaveAction action, AccessLevel access);

        ContentReference Move(ContentReference contentLink, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess);

        void Delete(ContentReference contentLink, bool forceDeletePermanently, AccessLevel accessLevel);
    }

    /// <summary>Saved content is kept as a copy; every read hands out a fresh writable copy.</summary>
    public class ContentRepository : IContentRepository
    {
        private readonly InMemoryStore _store;

        public ContentRepository(InMemoryStore store)
        {
            _store = store ?? throw new ArgumentNullException(nameof(store));
        }

        public T Get<T>(ContentReference contentLink) where T : IContentData
        {
            lock (_store)
            {
                var content = _store.Find(contentLink) ?? throw new ContentNotFoundException(contentLink);
                // A stored item of another type fails this cast with InvalidCastException, whereas
                // EPiServer throws TypeMismatchException.
                return (T)InMemoryStore.Copy(content);
            }
        }

        public T Get<T>(ContentReference contentLink, CultureInfo language) where T : IContentData => Get<T>(contentLink);

        public bool TryGet<T>(ContentReference contentLink, out T content) where T : IContentData
        {
            lock (_store)
            {
                var found = _store.Find(contentLink);
                content = found is T ? (T)InMemoryStore.Copy(found) : default(T);
                return found is T;
            }
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContentData
        {
            lock (_store)
            {
                return _store.ChildrenOf(contentLink).OfType<T>().Select(x => (T)InMemoryStore.Copy((IContent)x)).ToList();
            }
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language) where T : IContentData => GetChildren<T>(contentLink);

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink, ILanguageSelector selector) where T : IContentData => GetChildren<T>(contentLink);

        public IEnumerable<ContentReference> GetDescendents(ContentReference contentLink)
        {
            lock (_store)
            {
                return _store.Subtree(contentLink.ID).Where(x => x != contentLink.ID).OrderBy(x => x).Select(x => new ContentReference(x)).ToList();
            }
        }

        public IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, CultureInfo language)
        {
            lock (_store)
            {
                return contentLinks.Select(_store.Find).Where(x => x != null).Select(InMemoryStore.Copy).ToList();
            }
        }

        public T GetDefault<T>(ContentReference parentLink) where T : IContentData => GetDefault<T>(parentLink, 0);

        public T GetDefault<T>(ContentReference parentLink, CultureInfo language) where T : IContentData => GetDefault<T>(parentLink, 0);

        public T GetDefault<T>(ContentReference parentLink, int contentTypeID, CultureInfo language) where T : IContentData => GetDefault<T>(parentLink, contentTypeID);

        public T GetDefault<T>(ContentReference parentLink, int contentTypeID) where T : IContentData
        {
            lock (_store)
            {
                var type = contentTypeID > 0
                    ? _store.ContentTypes.FirstOrDefault(x => x.ID == contentTypeID)?.ModelType ?? throw new ArgumentException($"No content type with id {contentTypeID}.")
                    : typeof(T);
                var content = (T)Activator.CreateInstance(type);
                if (content is IContent item)
                {
                    item.ParentLink = parentLink;
                    item.ContentLink = ContentReference.EmptyReference;
                    item.ContentGuid = Guid.NewGuid();
                    item.ContentTypeID = _store.ContentTypeOf(type).ID;
                }
                return content;
            }
        }

        public ContentReference Save(IContent content, SaveAction action) => Save(content, action, AccessLevel.Edit);

        /// <summary>New content (no link or an unknown one) gets the next id; existing content is replaced. Codes of catalog content are unique.</summary>
        public ContentReference Save(IContent content, SaveAction action, AccessLevel access)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }
            // The action and access arguments are ignored. No draft, version or publish state is
            // kept and no access is checked. In EPiServer, the SaveAction decides whether content
            // is published or kept as a draft, and too little access makes the save throw.
            lock (_store)
            {
                if (_store.Find(content.ParentLink) == null)
                {
                    throw new InvalidOperationException($"Cannot save '{content.Name}': its parent {content.ParentLink} does not exist.");
                }
                var code = InMemoryStore.CodeOf(content);
                var existing = _store.Find(content.ContentLink);
                if ((content is NodeContent || content is EntryContentBase) && string.IsNullOrEmpty(code))
                {
                    throw new InvalidOperationException($"Cannot save '{content.Name}': catalog content needs a code.");
                }
                var sameCode = _store.FindByCode(code);
                if (sameCode != null && sameCode.ContentLink.ID != existing?.ContentLink.ID)
                {
                    throw new InvalidOperationException($"Cannot save '{content.Name}': the code '{code}' is taken by content {sameCode.ContentLink}.");
                }
                // The link returned here never carries a version, whereas EPiServer's Save returns
                // the link of the version it saved.
                var link = existing != null ? content.ContentLink.ToReferenceWithoutVersion() : new ContentReference(_store.NextContentId());
                content.ContentLink = link;
                if (content.ContentGuid == Guid.Empty)
                {
                    content.ContentGuid = Guid.NewGuid();
                }
                if (content.ContentTypeID == 0)
                {
                    content.ContentTypeID = _store.ContentTypeOf(content.GetType()).ID;
                }
                if (content is ContentBase routable && string.IsNullOrEmpty(routable.RouteSegment))
                {
                    routable.RouteSegment = _store.CreateRouteSegment(content);
                }
                var stored = InMemoryStore.Copy(content);
                stored.ParentLink = content.ParentLink.ToReferenceWithoutVersion();
                _store.Contents[link.ID] = stored;
                return link;
            }
        }

        public ContentReference Move(ContentReference contentLink, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess)
        {
            // Access levels are not checked here, unlike EPiServer, which refuses the move when
            // either side lacks the required access.
            lock (_store)
            {
                var content = _store.Find(contentLink) ?? throw new ContentNotFoundException(contentLink);
                if (_store.Find(destination) == null)
                {
                    throw new ContentNotFoundException(destination);
                }
                if (_store.Subtree(content.ContentLink.ID).Contains(destination.ID))
                {
                    throw new InvalidOperationException($"Cannot move {contentLink} below itself.");
                }
                content.ParentLink = destination.ToReferenceWithoutVersion();
                return content.ContentLink;
            }
        }

        /// <summary>Deletes the content with its descendants; without forceDeletePermanently content other than catalog content goes to the recycle bin.</summary>
        public void Delete(ContentReference contentLink, bool forceDeletePermanently, AccessLevel accessLevel)
        {
            lock (_store)
            {
                var content = _store.Find(contentLink) ?? throw new ContentNotFoundException(contentLink);
                if (!forceDeletePermanently && !(content is CatalogContentBase))
                {
                    content.ParentLink = new ContentReference(InMemoryStore.WasteBasketId);
                    return;
                }
                _store.Remove(_store.Subtree(content.ContentLink.ID));
            }
        }
    }
}
