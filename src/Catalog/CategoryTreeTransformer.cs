/*
 * Flattens each category tree DTO into one list of categories to save, with every parent placed
 * before its children. Transform stores the profiling item in a field, runs the base Initialize
 * for the context language, then, item by item, groups the tree's nodes by parent id and walks
 * them depth-first from the root key. TransformChildren recurses over that lookup, converting each
 * node with the base TransformCategory and appending its subtree. The _profilingItem field is
 * shared by both methods and is reassigned on every Transform enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryTreeTransformer<TCategoryTreeDto, TCategory> : CategoryBaseTransformer<ICategoryNodeDto, TCategory>, ITransformer<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>
        where TCategoryTreeDto : ICategoryTreeDto
        where TCategory : NodeContent, new()
    {
        /// <summary>
        /// Assigned when a Transform enumeration starts and read by TransformChildren, so it only
        /// holds a value once Transform's result has been enumerated.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;


        public CategoryTreeTransformer(ReferenceConverter referenceConverter, IContentRepository contentRepository, IExistingCategoryLookup<TCategory> existingContentLookup, ICategoryCodeResolver categoryCodeResolver, LanguageSelectorFactory languageSelectorFactory, IChannelConfiguration channelConfiguration, ICatalogCodeResolver catalogCodeResolver, ILanguageInformation languageInformation) 
            : base(referenceConverter, contentRepository, existingContentLookup, categoryCodeResolver, languageSelectorFactory, channelConfiguration, catalogCodeResolver, languageInformation)
        {
        }

        public IEnumerable<TransformedItem<TCategoryTreeDto, IReadOnlyCollection<CategoryToSave<TCategory>>>> Transform(ImportContext context, IEnumerable<TCategoryTreeDto> items, IRuntimeProfilingItem profilingItem)
        {
            // Transform uses yield return, so this check, the field assignment and Initialize all
            // run on first enumeration, not when Transform is called.
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            _profilingItem = profilingItem;

            _profilingItem.Monitor(() => { Initialize(context.Language); });

            foreach (var item in items)
            {
                // Nodes with a null ParentCategory are grouped under the empty string, which is
                // the key the recursion starts from. Example: A (parent null) and B (parent A)
                // give '' → [A] and 'A' → [B].
                var categoriesByParent = item.Categories.ToLookup(x => x.ParentCategory ?? string.Empty);
                yield return TransformedItem.Create(item, TransformChildren(context.Language, categoriesByParent, string.Empty));
            }
        }

        private IReadOnlyCollection<CategoryToSave<TCategory>> TransformChildren(string language, ILookup<string, ICategoryNodeDto> categoriesByParent, string parent)
        {
            var all = new List<CategoryToSave<TCategory>>();
            // A lookup yields an empty sequence for a missing key, so leaf nodes end the recursion
            // without a check. Each node is added before its subtree, so the example above
            // produces [A, B].
            foreach (ICategoryNodeDto category in categoriesByParent[parent])
            {
                _profilingItem.Monitor(() => { all.Add(TransformCategory(language, category)); });

                var subCategories = TransformChildren(language, categoriesByParent, category.RecordId);
                _profilingItem.MonitorStep(() => { all.AddRange(subCategories); });
            }

            return all;
        }
    }
}
