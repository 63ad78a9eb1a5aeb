/*
 * Loads content folders of type TContentFolder for the current store. The root folder is chosen
 * among the children of the site's global assets root by matching its name to the catalog code
 * resolved from the channel's StoreId. LoadAll returns that root followed by the children the base
 * loader fetches for it.
 */
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Core;
using EPiServer.Web;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ContentFolderLoader<TContentFolder> : BaseContentLoader<TContentFolder>, IContentFolderLoader<TContentFolder>
        where TContentFolder : ContentFolder
    {
        private readonly IContentLoader _contentLoader;
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly ICatalogCodeResolver _catalogCodeResolver;

        public ContentFolderLoader(IContentLoader contentLoader, IChannelConfiguration channelConfiguration, ICatalogCodeResolver catalogCodeResolver) 
            : base(contentLoader)
        {
            _contentLoader = contentLoader ?? throw new ArgumentNullException(nameof(contentLoader));
            _channelConfiguration = channelConfiguration ?? throw new ArgumentNullException(nameof(channelConfiguration));
            _catalogCodeResolver = catalogCodeResolver ?? throw new ArgumentNullException(nameof(catalogCodeResolver));
        }

        /// <summary>
        /// Returns an empty list, not null, when no root folder exists. Otherwise the root comes
        /// first, followed by its children in the order GetChildren yields them for the given sort
        /// order.
        /// </summary>
        public IEnumerable<TContentFolder> LoadAll(ILanguageSelector languageSelector, SortOrder sortOrder)
        {
            var root = GetRootContentFolder(languageSelector);

            if(root == null)
            {
                return new List<TContentFolder>();
            }

            var allFolders = new List<TContentFolder>() { root };
            allFolders.AddRange(GetChildren(root.ContentLink, languageSelector, sortOrder));

            return allFolders;
        }

        public TContentFolder GetRootContentFolder(ILanguageSelector languageSelector)
        {
            var assetRoot = SiteDefinition.Current.GlobalAssetsRoot;
            // The name comparison uses string.Equals, so it is case-sensitive, and the code is
            // resolved again for each child. If several children share the name, LastOrDefault
            // picks the last one. SiteDefinition.Current ties the lookup to the site of the
            // current context.
            return _contentLoader.GetChildren<TContentFolder>(assetRoot, languageSelector.Language)
                .LastOrDefault(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.StoreId)));
        }
    }
}
