/*
 * Pipeline step that turns staged category records into nodes ready to save, using the shared base
 * logic. Each call to Transform first initializes the base for the import's language and then
 * transforms the items one by one.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System;
    using System.Collections.Generic;
    using EPiServer;
    using EPiServer.Commerce.Catalog.ContentTypes;
    using EPiServer.Core;
    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Settings;
    using Prinerio.Storefront.Connector.Diagnostics;
    using Mediachase.Commerce.Catalog;

    /// <summary>
    /// The base is closed over ICategoryNodeDto rather than TCategoryNodeDto, so any item of the
    /// more specific type can be passed to TransformCategory.
    /// </summary>
    public class CategoryNodeTransformer<TCategoryNodeDto, TCategory> : CategoryBaseTransformer<ICategoryNodeDto, TCategory>, ITransformer<TCategoryNodeDto, CategoryToSave<TCategory>>
        where TCategoryNodeDto : ICategoryNodeDto where TCategory : NodeContent, new()
    {
        public CategoryNodeTransformer(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            IExistingCategoryLookup<TCategory> existingContentLookup,
            ICategoryCodeResolver categoryCodeResolver,
            LanguageSelectorFactory languageSelectorFactory,
            IChannelConfiguration channelConfiguration,
            ICatalogCodeResolver catalogCodeResolver,
            ILanguageInformation languageInformation)
            : base(referenceConverter, contentRepository, existingContentLookup, categoryCodeResolver, languageSelectorFactory, channelConfiguration, catalogCodeResolver, languageInformation)
        {
        }

        public IEnumerable<TransformedItem<TCategoryNodeDto, CategoryToSave<TCategory>>> Transform(ImportContext context, IEnumerable<TCategoryNodeDto> items, IRuntimeProfilingItem profilingItem)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // Must come before the loop, because TransformCategory needs the catalog and language
            // selector set here; inside an iterator it runs when enumeration starts, and again on
            // every new enumeration.
            profilingItem.Monitor(() => Initialize(context.Language));

            foreach (var item in items)
            {
                yield return profilingItem.MonitorStep(() => TransformedItem.Create(item, TransformCategory(context.Language, item)));
            }
        }
    }
}
