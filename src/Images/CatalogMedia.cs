using EPiServer.Core;
using EPiServer.Framework.DataAnnotations;
using Prinerio.Storefront.Connector.Catalog;

namespace Prinerio.Storefront.Connector.Images
{
    /// <summary>
    /// The site's media content type for the files the catalog import downloads.
    /// </summary>
    [MediaDescriptor(ExtensionString = "jpg,jpeg,png,gif,pdf")]
    public class CatalogMedia : MediaData, IMediaItem
    {
        /// <summary>
        /// Virtual, as the CMS requires for persisted content properties.
        /// </summary>
        public virtual string SourceUrl { get; set; }

        public virtual string ContentIdentifier { get; set; }
    }
}
