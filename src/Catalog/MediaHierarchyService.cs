/*
 * Maps catalog categories to asset content folders by walking the two trees in parallel, and can
 * create missing folders so that the folder tree mirrors the categories. Both tree methods first
 * store the language selector in a field that the loaders and folder creation read, so it has to
 * be set before any tree is built. The category tree is rooted at the catalog whose name equals
 * the store's resolved code, and the folder tree at the folder with that same name. Children are
 * paired by route segment, ignoring case, and each pair maps the category link to the folder link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.Security;
using Mediachase.Commerce.Catalog;
using EPiServer.DataAccess;
using EPiServer.Web;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class MediaHierarchyService : IMediaHierarchyService
    {
        private readonly ICategoryLoader<NodeContent> _categoryLoader;
        private readonly ICatalogCodeResolver _catalogCodeResolver;
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly IContentFolderLoader<ContentFolder> _contentFolderLoader;
        private readonly IContentLoader _contentLoader;
        private readonly ReferenceConverter _referenceConverter;
        private readonly IContentRepository _contentRepository;
        /// <summary>
        /// Set by each public tree method, and GetCategoryTree, GetContentFolderTree and
        /// CreateContentFolder depend on it being set first.
        /// </summary>
        private ILanguageSelector _languageSelector;

        public MediaHierarchyService(ICategoryLoader<NodeContent> categoryLoader, ICatalogCodeResolver catalogCodeResolver, IChannelConfiguration channelConfiguration, IContentFolderLoader<ContentFolder> contentFolderLoader, IContentLoader contentLoader, ReferenceConverter referenceConverter, IContentRepository contentRepository)
        {
            _categoryLoader = categoryLoader ?? throw new ArgumentNullException(nameof(categoryLoader));
            _catalogCodeResolver = catalogCodeResolver ?? throw new ArgumentNullException(nameof(catalogCodeResolver));
            _channelConfiguration = channelConfiguration ?? throw new ArgumentNullException(nameof(channelConfiguration));
            _contentFolderLoader = contentFolderLoader ?? throw new ArgumentNullException(nameof(contentFolderLoader));
            _contentLoader = contentLoader ?? throw new ArgumentNullException(nameof(contentLoader));
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
        }

        public Dictionary<ContentReference, ContentReference> GetCategoryToContentFolderMapping(ILanguageSelector languageSelector)
        {
            _languageSelector = languageSelector ?? throw new ArgumentNullException(nameof(languageSelector));
            var categoryTree = GetCategoryTree();
            var contentFolderTree = GetContentFolderTree();

            // In this read-only mode, unmatched categories and their descendants are left out of
            // the map, and a missing channel folder yields an empty map.
            return GetCategoryToContentFolder(categoryTree, contentFolderTree, SiteDefinition.Current.GlobalAssetsRoot);
        }

        public void SynchronizeMediaTree(ILanguageSelector languageSelector)
        {
            _languageSelector = languageSelector ?? throw new ArgumentNullException(nameof(languageSelector));
            var categoryTree = GetCategoryTree();
            var contentFolderTree = GetContentFolderTree();

            // In sync mode, missing folders are created starting from GlobalAssetsRoot, so every
            // category ends up with a folder, and the returned map is discarded.
            GetCategoryToContentFolder(categoryTree, contentFolderTree, SiteDefinition.Current.GlobalAssetsRoot, true);
        }

        /// <summary>
        /// Does not touch the stored selector, and falls back to the site's global assets root when
        /// no root folder is found.
        /// </summary>
        public ContentReference GetContentFolderFallback(ILanguageSelector languageSelector)
        {
            var rootContentFolder = _contentFolderLoader.GetRootContentFolder(languageSelector);
            return rootContentFolder != null ? rootContentFolder.ContentLink : SiteDefinition.Current.GlobalAssetsRoot;
        }

        private Dictionary<ContentReference, ContentReference> GetCategoryToContentFolder(MediaHierarchyNode categoryTree, MediaHierarchyNode contentFolderTree, ContentReference contentFolderParent, bool shouldSynchronizeTrees = false)
        {
            ContentFolder createdContentFolder = null;
            var dict = new Dictionary<ContentReference, ContentReference>();
            // A node mismatches when no folder was paired with it or when the route segments
            // differ, ignoring case.
            if (contentFolderTree == null || !categoryTree.RouteSegment.Equals(contentFolderTree.RouteSegment, StringComparison.OrdinalIgnoreCase))
            {
                if (shouldSynchronizeTrees == false)
                {
                    return dict;
                }

                // A newly created folder has no existing children to match, so clearing
                // contentFolderTree makes every descendant be created as well.
                createdContentFolder = CreateContentFolder(categoryTree, contentFolderParent);
                contentFolderTree = null;
            }

            // Example: category Shoes with route "shoes", paired with a folder whose route is
            // "SHOES", maps the Shoes link to that folder's link.
            dict.Add(categoryTree.ContentLink, contentFolderTree?.ContentLink ?? createdContentFolder.ContentLink);

            foreach (var child in categoryTree.Children)
            {
                var folderParent = contentFolderTree?.ContentLink ?? createdContentFolder.ContentLink;
                // Folder children that no category matches are left untouched.
                var contentFolderChild = contentFolderTree?.Children?.FirstOrDefault(x => x.RouteSegment.Equals(child.RouteSegment, StringComparison.OrdinalIgnoreCase));

                var childDictionary = GetCategoryToContentFolder(child, contentFolderChild, folderParent, shouldSynchronizeTrees);

                foreach (var item in childDictionary)
                {
                    // Dictionary.Add throws if a category link appears twice in the tree.
                    dict.Add(item.Key, item.Value);
                }
            }

            return dict;
        }

        private ContentFolder CreateContentFolder(MediaHierarchyNode categoryTree, ContentReference assetParent)
        {
            // The new folder is created in the selector's language under the given parent, and it
            // takes the category's name and route segment.
            var contentFolder = _contentRepository.GetDefault<ContentFolder>(assetParent, _languageSelector.Language);
            contentFolder.Name = categoryTree.Name;
            contentFolder.RouteSegment = categoryTree.RouteSegment;

            // The folder is published at once with NoAccess as the required level, so the save
            // demands no access rights. Its returned link is kept so that children can be created
            // beneath it.
            contentFolder.ContentLink = _contentRepository.Save(contentFolder, SaveAction.Publish, AccessLevel.NoAccess);

            return contentFolder;
        }

        private MediaHierarchyNode GetCategoryTree()
        {
            var rootLink = _referenceConverter.GetRootLink();
            var allNodes = _categoryLoader.LoadAll(_languageSelector, SortOrder.ParentsFirst);
            // First throws if no catalog under the root has a name equal to the resolved store
            // code.
            var catalog = _contentLoader.GetChildren<CatalogContent>(rootLink, _languageSelector.Language).First(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.StoreId)));

            return new MediaHierarchyNode
            {
                Name = catalog.Name,
                RouteSegment = catalog.RouteSegment,
                ContentLink = catalog.ContentLink,
                Children = BuildCategoryTree(allNodes.ToList(), catalog.ContentLink)
            };
        }

        private List<MediaHierarchyNode> BuildCategoryTree(IReadOnlyCollection<NodeContent> nodes, ContentReference parentLink)
        {

            // Each level rescans the whole flat list for nodes whose parent matches, ignoring work
            // IDs, so nodes not reachable from the catalog are left out.
            return nodes.Where(x => x.ParentLink.CompareToIgnoreWorkID(parentLink)).Select(source => new MediaHierarchyNode
            {
                Name = source.Name,
                RouteSegment = source.RouteSegment,
                ContentLink = source.ContentLink,
                Children = BuildCategoryTree(nodes, source.ContentLink)
            }).ToList();
        }

        private MediaHierarchyNode GetContentFolderTree()
        {
            var allContentFolders = _contentFolderLoader.LoadAll(_languageSelector, SortOrder.ParentsFirst).ToList();
            // The channel folder is searched at any depth by exact, case-sensitive name.
            var channelContentFolder = allContentFolders.FirstOrDefault(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.StoreId)));

            if (channelContentFolder == null)
            {
                return null;
            }

            return new MediaHierarchyNode
            {
                Name = channelContentFolder.Name,
                RouteSegment = channelContentFolder.RouteSegment,
                ContentLink = channelContentFolder.ContentLink,
                Children = BuildContentFolderTree(allContentFolders, channelContentFolder.ContentLink)
            };
        }

        private List<MediaHierarchyNode> BuildContentFolderTree(IReadOnlyCollection<ContentFolder> contentFolders, ContentReference parentLink)
        {

            return contentFolders.Where(x => x.ParentLink.CompareToIgnoreWorkID(parentLink)).Select(source => new MediaHierarchyNode
            {
                Name = source.Name,
                RouteSegment = source.RouteSegment,
                ContentLink = source.ContentLink,
                Children = BuildContentFolderTree(contentFolders, source.ContentLink)
            }).ToList();
        }
    }
}
