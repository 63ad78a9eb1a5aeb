/*
 * Loads the categories of the current channel's catalog. It finds, under the commerce root, the
 * catalog named by the same ICatalogCodeResolver that CatalogTransformer uses to name catalogs. It
 * then hands that catalog's link to the base loader's GetChildren with the requested language and
 * sort order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryLoader<T> : BaseContentLoader<T>, ICategoryLoader<T>
        where T : NodeContent
    {
        private readonly IContentLoader _contentLoader;
        private readonly ReferenceConverter _referenceConverter;
        private readonly Settings.IChannelConfiguration _channelConfiguration;
        private readonly ICatalogCodeResolver _catalogCodeResolver;

        public CategoryLoader(IContentLoader contentLoader, ReferenceConverter referenceConverter, Settings.IChannelConfiguration channelConfiguration, ICatalogCodeResolver catalogCodeResolver)
            : base(contentLoader)
        {
            if (contentLoader == null)
            {
                throw new ArgumentNullException(nameof(contentLoader));
            }

            if (referenceConverter == null)
            {
                throw new ArgumentNullException(nameof(referenceConverter));
            }

            if (channelConfiguration == null)
            {
                throw new ArgumentNullException(nameof(channelConfiguration));
            }

            if (catalogCodeResolver == null)
            {
                throw new ArgumentNullException(nameof(catalogCodeResolver));
            }

            _contentLoader = contentLoader;
            _referenceConverter = referenceConverter;
            _channelConfiguration = channelConfiguration;
            _catalogCodeResolver = catalogCodeResolver;
        }

        public IEnumerable<T> LoadAll(ILanguageSelector languageSelector, SortOrder sortOrder)
        {
            // Resolve starting node
            var rootLink = _referenceConverter.GetRootLink();

            // String.Equals here is ordinal and case-sensitive, unlike the case-insensitive lookup
            // in CatalogTransformer. First throws InvalidOperationException when no root catalog
            // matches the resolved StoreId.
            var catalog = _contentLoader.GetChildren<CatalogContent>(rootLink, languageSelector.Language).First(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.StoreId)));

            // The result, including its depth and order, is whatever the base class GetChildren
            // returns for this catalog and sort order.
            return GetChildren(catalog.ContentLink, languageSelector, sortOrder);
        }
    }
}
