/*
 * Tree node used for both categories and content folders, paired across the two trees by
 * RouteSegment.
 */
using EPiServer.Core;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class MediaHierarchyNode
    {
        public string Name { get; set; }
        public string RouteSegment { get; set; }
        public ContentReference ContentLink { get; set; }
        public List<MediaHierarchyNode> Children { get; set; }
    }
}
