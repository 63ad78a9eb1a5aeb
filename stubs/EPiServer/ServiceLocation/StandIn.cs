// Stand-in for EPiServer CMS/Commerce: registers the stand-in's services, sharing one in-memory store, in a StructureMap
// container, as the EPiServer site would have them registered.
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Core;
using EPiServer.Data.Dynamic;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Blobs;
using EPiServer.Web;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Markets;
using Mediachase.Commerce.Pricing;
using StructureMap;

namespace EPiServer.ServiceLocation
{
    public static class StandIn
    {
        /// <summary>
        /// Registers the content repository/loader, reference converter, relation/links/association repositories, price and
        /// market services, blob factory, content types, media resolver, language selector factory, site definitions (the
        /// current SiteDefinition too) and the dynamic data store factory. Returns the store they share.
        /// </summary>
        public static InMemoryStore Register(ConfigurationExpression configuration)
        {
            var store = new InMemoryStore();
            var content = new ContentRepository(store);
            var links = new LinksRepository(store);
            var blobs = new BlobFactory();
            configuration.For<InMemoryStore>().Use(store);
            configuration.For<IContentRepository>().Use(content);
            configuration.For<IContentLoader>().Use(content);
            configuration.For<ReferenceConverter>().Use(new ReferenceConverter(store));
            configuration.For<IRelationRepository>().Use(links);
            configuration.For<ILinksRepository>().Use(links);
            configuration.For<IAssociationRepository>().Use(links);
            configuration.For<IPriceDetailService>().Use(new PriceDetailService(store));
            configuration.For<IMarketService>().Use(new MarketService(store));
            configuration.For<IBlobFactory>().Use(blobs);
            configuration.For<BlobFactory>().Use(blobs);
            configuration.For<IContentTypeRepository>().Use(new ContentTypeRepository(store));
            configuration.For<ContentMediaResolver>().Use(new ContentMediaResolver());
            configuration.For<LanguageSelectorFactory>().Use(new LanguageSelectorFactory());
            configuration.For<ISiteDefinitionRepository>().Use(new SiteDefinitionRepository());
            configuration.For<SiteDefinition>().Use(() => SiteDefinition.Current);
            configuration.For<DynamicDataStoreFactory>().Use(new DynamicDataStoreFactory());
            return store;
        }
    }
}
