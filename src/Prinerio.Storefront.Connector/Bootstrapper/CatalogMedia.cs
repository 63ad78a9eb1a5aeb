using EPiServer.Core;
using EPiServer.Framework.DataAnnotations;
using Prinerio.Storefront.Connector.Catalog;

namespace Prinerio.Storefront.Connector.Images
{
    [MediaDescriptor(ExtensionString = "jpg,jpeg,gif,png")]
    public class CatalogMedia : MediaData, IMediaItem
    {
        public virtual string SourceUrl { get; set; }

        public virtual string ContentIdentifier { get; set; }
    }
}
