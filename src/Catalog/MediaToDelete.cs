/*
 * Pairs a catalog item with the link of one media to remove from it; only the media's ContentLink
 * is kept, not the media content itself.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class MediaToDelete<TEntry> where TEntry : CatalogContentBase, IAssetContainer
    {
        public MediaToDelete(TEntry parent, IContent media)
        {
            Parent = parent;
            AssetLink = media.ContentLink;
        }

        public TEntry Parent { get; set; }
        public ContentReference AssetLink { get; set; }
    }
}
