/*
 * Shared logic that turns a staged category record into an EPiServer catalog node ready to save.
 * Initialize must run first for a language: it builds the language selector and finds the catalog
 * whose name equals the code resolved from the store id, and keeps both in instance fields.
 * TransformCategory then either reuses an existing node found by its resolved code, as a writable
 * clone, or creates a default node under that catalog. It returns the node wrapped with the parent
 * record id and the record's own id.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using EPiServer;
    using EPiServer.Commerce.Catalog.ContentTypes;
    using EPiServer.Core;
    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Settings;
    using Prinerio.Storefront.Connector.Diagnostics;
    using System;
    using System.Linq;
    using Mediachase.Commerce.Catalog;

    public abstract class CategoryBaseTransformer<TCategoryNodeDto, TCategory> where TCategoryNodeDto : ICategoryNodeDto
        where TCategory : NodeContent, new()
    {
        private readonly ReferenceConverter _referenceConverter;
        private readonly IContentRepository _contentRepository;
        private readonly IExistingCategoryLookup<TCategory> _existingContentLookup;
        private readonly ICategoryCodeResolver _categoryCodeResolver;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly ICatalogCodeResolver _catalogCodeResolver;
        private readonly ILanguageInformation _languageInformation;

        /// <summary>
        /// Set by Initialize and read by TransformCategory when it creates a new node; if
        /// TransformCategory runs first, these are still null.
        /// </summary>
        private ILanguageSelector _languageSelector;
        private CatalogContent _catalog;

        protected CategoryBaseTransformer(
            ReferenceConverter referenceConverter,
            IContentRepository contentRepository,
            IExistingCategoryLookup<TCategory> existingContentLookup,
            ICategoryCodeResolver categoryCodeResolver,
            LanguageSelectorFactory languageSelectorFactory,
            IChannelConfiguration channelConfiguration,
            ICatalogCodeResolver catalogCodeResolver,
            ILanguageInformation languageInformation)
        {
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            _existingContentLookup = existingContentLookup ?? throw new ArgumentNullException(nameof(existingContentLookup));
            _categoryCodeResolver = categoryCodeResolver ?? throw new ArgumentNullException(nameof(categoryCodeResolver));
            _languageSelectorFactory = languageSelectorFactory ?? throw new ArgumentNullException(nameof(languageSelectorFactory));
            _channelConfiguration = channelConfiguration ?? throw new ArgumentNullException(nameof(channelConfiguration));
            _catalogCodeResolver = catalogCodeResolver ?? throw new ArgumentNullException(nameof(catalogCodeResolver));
            _languageInformation = languageInformation ?? throw new ArgumentNullException(nameof(languageInformation));
        }

        protected CategoryToSave<TCategory> TransformCategory(string language, TCategoryNodeDto category)
        {
            var code = _categoryCodeResolver.ResolveCode(category.RecordId);
            var existingCategory = _existingContentLookup.GetExistingOrNull(language, code);

            TCategory categoryNode;
            // Stored content is read-only, so an existing node is cloned before its fields are
            // changed.
            if (existingCategory != null)
            {
                categoryNode = (TCategory)existingCategory.CreateWritableClone();
            }
            else
            {
                categoryNode = _contentRepository.GetDefault<TCategory>(_catalog.ContentLink, _languageSelector.Language);
                categoryNode.Code = code;
            }

            // The name is written only for a new or unnamed node, or when importing the default
            // language, so an import in another language does not overwrite the name of an
            // existing node.
            if (string.IsNullOrEmpty(categoryNode.Name) || language.Equals(_languageInformation.DefaultLanguage))
            {
                categoryNode.Name = category.Name;
            }

            // A missing parent becomes the empty string, which the writer treats as a top-level
            // category placed directly under the catalog.
            return new CategoryToSave<TCategory>(categoryNode, category.ParentCategory ?? string.Empty, category.RecordId);
        }

        protected void Initialize(string language)
        {
            _languageSelector = _languageSelectorFactory.Create(language);

            var root = _referenceConverter.GetRootLink();

            // Matches on the catalog's Name, not a code; First throws InvalidOperationException
            // when no catalog under the root matches.
            _catalog = _contentRepository
                .GetChildren<CatalogContent>(root, _languageSelector.Language)
                .First(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.StoreId)));
        }
    }
}
