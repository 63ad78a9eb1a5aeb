// Stand-in for EPiServer CMS: content data and the base content types (folders, media).
using System;
using EPiServer.Framework.Blobs;

namespace EPiServer.Core
{
    public interface IContentData
    {
        PropertyDataCollection Property { get; }
    }

    public interface IContent : IContentData
    {
        string Name { get; set; }

        ContentReference ContentLink { get; set; }

        ContentReference ParentLink { get; set; }

        Guid ContentGuid { get; set; }

        int ContentTypeID { get; set; }
    }

    /// <summary>Content data; its properties by name are the public read/write properties the site's content type declares.</summary>
    public abstract class ContentData : IContentData
    {
        private PropertyDataCollection _property;

        public PropertyDataCollection Property => _property ?? (_property = new PropertyDataCollection(this));

        public void SetValue(string index, object value)
        {
            var property = Property[index] ?? throw new ArgumentException($"Property '{index}' does not exist on {GetType().Name}.", nameof(index));
            property.Value = value;
        }

        public virtual object CreateWritableClone()
        {
            // A shallow copy, so a Blob or any other object held in a field stays shared with the
            // stored item. This stub keeps no read-only state, whereas EPiServer hands out
            // read-only content that only a writable clone may change.
            var clone = (ContentData)MemberwiseClone();
            clone._property = null;
            return clone;
        }
    }

    public abstract class ContentBase : ContentData, IContent
    {
        public virtual string Name { get; set; }

        public virtual ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;

        public virtual ContentReference ParentLink { get; set; }

        public virtual Guid ContentGuid { get; set; }

        public virtual int ContentTypeID { get; set; }

        public virtual string RouteSegment { get; set; }
    }

    public class ContentFolder : ContentBase
    {
    }

    public abstract class MediaData : ContentBase
    {
        public virtual Blob BinaryData { get; set; }

        public virtual Uri BinaryDataContainer => new Uri("epi.fx.blob://default/" + ContentGuid.ToString("N"));
    }

    public class ContentNotFoundException : Exception
    {
        public ContentNotFoundException(ContentReference contentLink) : base($"Content with id {contentLink} was not found.")
        {
            ContentLink = contentLink;
        }

        public ContentReference ContentLink { get; }
    }
}
