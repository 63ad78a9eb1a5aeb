/*
 * Turns partitions of imported category records into catalog node content ready to be saved,
 * giving one result per partition paired with its source records. Transform first resolves the
 * language selector and the channel's catalog. It then groups each partition's records by parent
 * id and walks the tree from parent 0, so each category is followed by its descendants. For every
 * record the category code is looked up: a found node is cloned for writing, otherwise a new node
 * is created under the catalog with that code. The selector, catalog and profiling item are
 * instance state, set on each Transform call and read during the walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryTransformer<T> : ITransformer<IReadOnlyCollection<CategoryDto>, IReadOnlyCollection<CategoryToSave<T>>> where T: NodeContent, new()
    {
        private readonly ReferenceConverter _referenceConverter;
        private readonly IContentRepository _contentRepository;
        private readonly IExistingCategoryLookup<T> _existingContentLookup;
        private readonly ICategoryCodeResolver _categoryCodeResolver;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly ICatalogCodeResolver _catalogCodeResolver;
        /// <summary>
        /// Set by Initialize on each Transform call and read by TransformCategory while results are
        /// enumerated, so overlapping enumerations on one instance share these three values.
        /// </summary>
        private ILanguageSelector _languageSelector;
        private CatalogContent _catalog;
        private IRuntimeProfilingItem _profilingItem;

        public CategoryTransformer(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            IExistingCategoryLookup<T> existingContentLookup,
            ICategoryCodeResolver categoryCodeResolver,
            LanguageSelectorFactory languageSelectorFactory,
            IChannelConfiguration channelConfiguration,
            ICatalogCodeResolver catalogCodeResolver)
        {
            if (referenceConverter == null)
            {
                throw new ArgumentNullException("referenceConverter");
            }
            if (contentRepository == null)
            {
                throw new ArgumentNullException("contentRepository");
            }
            if (existingContentLookup == null)
            {
                throw new ArgumentNullException("existingContentLookup");
            }
            if (categoryCodeResolver == null)
            {
                throw new ArgumentNullException("categoryCodeResolver");
            }
            if (languageSelectorFactory == null)
            {
                throw new ArgumentNullException("languageSelectorFactory");
            }
            if (channelConfiguration == null)
            {
                throw new ArgumentNullException("channelConfiguration");
            }
            if (catalogCodeResolver == null)
            {
                throw new ArgumentNullException("catalogCodeResolver");
            }

            _referenceConverter = referenceConverter;
            _contentRepository = contentRepository;
            _existingContentLookup = existingContentLookup;
            _categoryCodeResolver = categoryCodeResolver;
            _languageSelectorFactory = languageSelectorFactory;
            _channelConfiguration = channelConfiguration;
            _catalogCodeResolver = catalogCodeResolver;
        }

        /// <summary>
        /// Being an iterator, nothing here runs until the caller starts enumerating the result, not
        /// even the null check or Initialize.
        /// </summary>
        public IEnumerable<TransformedItem<IReadOnlyCollection<CategoryDto>, IReadOnlyCollection<CategoryToSave<T>>>> Transform(ImportContext context, IEnumerable<IReadOnlyCollection<CategoryDto>> items, IRuntimeProfilingItem profilingItem)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            _profilingItem = profilingItem;
            profilingItem.Monitor(() => Initialize(context.Language));

            foreach (IReadOnlyCollection<CategoryDto> itemsPartition in items)
            {
                // A key with no records yields an empty group, which ends the recursion at leaf
                // categories.
                ILookup<long, CategoryDto> categoriesByParent = itemsPartition.ToLookup(x => x.ParentCategory);

                // Only records reachable from parent 0 through parents in the same partition
                // appear in the result; for example, a record whose parent id belongs to another
                // partition is left out.
                yield return TransformedItem.Create(itemsPartition, TransformChildren(context.Language, categoriesByParent, parent: 0));
            }
        }

        private IReadOnlyCollection<CategoryToSave<T>> TransformChildren(string language, ILookup<long, CategoryDto> categoriesByParent, long parent)
        {
            var all = new List<CategoryToSave<T>>();

            // Depth-first, parent before children: with A (id 1, parent 0), B (id 2, parent 1) and
            // C (id 3, parent 0) the list is A, B, C.
            foreach (CategoryDto category in categoriesByParent[parent])
            {
                _profilingItem.Monitor(() => all.Add(TransformCategory(language, category)));
                IReadOnlyCollection<CategoryToSave<T>> subCategories = TransformChildren(language, categoriesByParent, category.RecordId);
                _profilingItem.MonitorStep(() => all.AddRange(subCategories));
            }

            return all;
        }

        private CategoryToSave<T> TransformCategory(string language, CategoryDto category)
        {
            string categoryCode = _categoryCodeResolver.ResolveCode(category.RecordId);
            T existingOrNull = _existingContentLookup.GetExistingOrNull(language, categoryCode);
            T content;
            if (existingOrNull != null)
            {
                // Stored content is read-only, so edits go to a writable clone.
                content = (T)existingOrNull.CreateWritableClone();
            }
            else
            {
                // New nodes get the catalog as parent and the selector's language; the record's
                // own parent id is only carried along in CategoryToSave.
                content = _contentRepository.GetDefault<T>(_catalog.ContentLink, _languageSelector.Language);
                content.Code = categoryCode;
            }

            return new CategoryToSave<T>(content, category.ParentCategory, category.RecordId);
        }

        private void Initialize(string language)
        {
            _languageSelector = _languageSelectorFactory.Create(language);
            ContentReference commerceRoot = _referenceConverter.GetRootLink();
            // First throws if no catalog under the commerce root has a name exactly equal,
            // case-sensitively, to the code resolved for the configured channel; the code is
            // resolved again for each child checked.
            _catalog = _contentRepository.GetChildren<CatalogContent>(commerceRoot, _languageSelector.Language)
                .First(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.ChannelId)));
        }
    }
}
