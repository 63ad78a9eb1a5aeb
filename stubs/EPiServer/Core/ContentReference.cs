// Stand-in for EPiServer CMS: ContentReference, the link to a content item (id, work id, provider).
using System;

namespace EPiServer.Core
{
    public class ContentReference : IEquatable<ContentReference>
    {
        public static readonly ContentReference EmptyReference = new ContentReference(0);

        public ContentReference(int contentID) : this(contentID, 0, null) { }

        public ContentReference(int contentID, int versionID) : this(contentID, versionID, null) { }

        public ContentReference(int contentID, int versionID, string providerName)
        {
            ID = contentID;
            WorkID = versionID;
            ProviderName = string.IsNullOrEmpty(providerName) ? null : providerName;
        }

        public int ID { get; }

        public int WorkID { get; }

        public string ProviderName { get; }

        public static bool IsNullOrEmpty(ContentReference contentLink) => contentLink is null || contentLink.ID == 0;

        public bool CompareToIgnoreWorkID(ContentReference contentReference) =>
            !(contentReference is null) && ID == contentReference.ID && ProviderName == contentReference.ProviderName;

        public ContentReference ToReferenceWithoutVersion() => new ContentReference(ID, 0, ProviderName);

        public bool Equals(ContentReference other) => CompareToIgnoreWorkID(other) && WorkID == other.WorkID;

        public override bool Equals(object obj) => Equals(obj as ContentReference);

        public override int GetHashCode() => (ID * 397) ^ WorkID ^ (ProviderName?.GetHashCode() ?? 0);

        public static bool operator ==(ContentReference x, ContentReference y) => x is null ? y is null : x.Equals(y);

        public static bool operator !=(ContentReference x, ContentReference y) => !(x == y);

        public override string ToString() =>
            ID + (WorkID != 0 ? "_" + WorkID : string.Empty) + (ProviderName != null ? "__" + ProviderName : string.Empty);
    }
}
