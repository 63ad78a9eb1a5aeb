/*
 * Turns each staged category set into a flat, parent-first list of catalog nodes ready to save.
 * Transform first runs Initialize, which picks the language and finds the store's catalog, storing
 * both in fields that TransformCategory reads later. It then groups the set's categories by parent
 * and walks the tree from parent 0. Each category becomes either a writable clone of the existing
 * node with the same resolved code or a new default node under the catalog. The profiling item is
 * also kept in a field, so one instance holds per-run state across these calls.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Prinerio.Storefront.Connector.Diagnostics;
    using Prinerio.Storefront.Connector.Settings;

    using EPiServer;
    using EPiServer.Commerce.Catalog.ContentTypes;
    using EPiServer.Core;

    using Mediachase.Commerce.Catalog;

    public class CategoryTransformer<TCategorySetDto, TCategory> : ITransformer<TCategorySetDto, IReadOnlyCollection<CategoryToSave<TCategory>>>
        where TCategorySetDto : ICategorySetDto
        where TCategory : NodeContent, new()
    {
        private readonly ReferenceConverter _referenceConverter;

        private readonly IContentRepository _contentRepository;

        private readonly IExistingCategoryLookup<TCategory> _existingContentLookup;

        private readonly ICategoryCodeResolver _categoryCodeResolver;

        private readonly LanguageSelectorFactory _languageSelectorFactory;

        private readonly IChannelConfiguration _channelConfiguration;

        private readonly ICatalogCodeResolver _catalogCodeResolver;

        /// <summary>
        /// This field and _catalog are set by Initialize and read by TransformCategory for new
        /// nodes. Both stay null until a Transform result is first enumerated.
        /// </summary>
        private ILanguageSelector _languageSelector;

        private CatalogContent _catalog;

        private IRuntimeProfilingItem _profilingItem;

        public CategoryTransformer(ReferenceConverter referenceConverter, IContentRepository contentRepository, IExistingCategoryLookup<TCategory> existingContentLookup, ICategoryCodeResolver categoryCodeResolver, LanguageSelectorFactory languageSelectorFactory, IChannelConfiguration channelConfiguration, ICatalogCodeResolver catalogCodeResolver)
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
        /// Because this is an iterator, the null check, Initialize and all transformation run only
        /// when the result is enumerated. Each item's tree is built as that item is reached.
        /// </summary>
        public IEnumerable<TransformedItem<TCategorySetDto, IReadOnlyCollection<CategoryToSave<TCategory>>>> Transform(ImportContext context, IEnumerable<TCategorySetDto> items, IRuntimeProfilingItem profilingItem)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            _profilingItem = profilingItem;

            _profilingItem.Monitor(() => this.Initialize(context.Language));

            foreach (var item in items)
            {
                // Grouping by parent id means a parent with no children looks up to an empty
                // sequence, which ends the recursion.
                ILookup<long, ICategoryDto> categoriesByParent = item.Categories.ToLookup(x => x.ParentCategory);

                // Root categories are those with parent 0. Categories whose parent chain never
                // reaches 0 are left out of the result.
                yield return TransformedItem.Create(item, this.TransformChildren(context.Language, categoriesByParent, 0));
            }
        }

        private IReadOnlyCollection<CategoryToSave<TCategory>> TransformChildren(string language, ILookup<long, ICategoryDto> categoriesByParent, long parent)
        {
            var all = new List<CategoryToSave<TCategory>>();

            // The list is built depth-first in pre-order, with each category added before its
            // subtree. Example: A (id 1, parent 0), B (id 2, parent 1) and C (id 3, parent 0)
            // yield A, B, C, so parents precede their children.
            foreach (var category in categoriesByParent[parent])
            {
                _profilingItem.Monitor(() => all.Add(this.TransformCategory(language, category)));

                var subCategories = this.TransformChildren(language, categoriesByParent, category.RecordId);

                _profilingItem.MonitorStep(() => all.AddRange(subCategories));
            }

            return all;
        }

        private CategoryToSave<TCategory> TransformCategory(string language, ICategoryDto category)
        {
            var code = _categoryCodeResolver.ResolveCode(category.RecordId);

            var existingOrNull = _existingContentLookup.GetExistingOrNull(language, code);

            TCategory productCategory;

            if (existingOrNull != null)
            {
                // Content read from the repository is read-only, so an editable clone is made
                // before the node is changed.
                productCategory = (TCategory)existingOrNull.CreateWritableClone();
            }
            else
            {
                // New nodes are created under the store's catalog found in Initialize, and only
                // they get the code assigned; existing nodes keep theirs.
                productCategory = _contentRepository.GetDefault<TCategory>(_catalog.ContentLink, _languageSelector.Language);
                productCategory.Code = code;
            }

            // Carries the source parent and record id with the node; CategoryNamePatcher matches
            // nodes back to their DTOs by this RecordId.
            return new CategoryToSave<TCategory>(productCategory, category.ParentCategory, category.RecordId);
        }

        private void Initialize(string language)
        {
            _languageSelector = _languageSelectorFactory.Create(language);
            var rootLinkReference = _referenceConverter.GetRootLink();

            // Picks the root's child catalog whose Name equals the code resolved from the
            // configured store id, compared case-sensitively. First throws
            // InvalidOperationException if none matches, which stops the enumeration.
            _catalog = _contentRepository.GetChildren<CatalogContent>(rootLinkReference, _languageSelector.Language).First(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.StoreId)));
        }
    }
}
