/*
 * Saves batches of transformed category nodes into the commerce catalog, placing each node under
 * the node saved earlier for its parent record, or under the store's catalog when there is none.
 * Write is lazy because it uses yield, so nothing is saved until the caller enumerates it.
 * Initialize then looks up the catalog once per call into _catalog, which SetParent reads. Parent
 * links are kept for one transformed item only, so a parent must come before its children in the
 * same collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.Logging;
using Mediachase.Commerce.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
	public class CategoryWriter<TCategorySetDto, TCategory> : IWriter<TCategorySetDto, IReadOnlyCollection<CategoryToSave<TCategory>>>
		where TCategorySetDto : ICategorySetDto
		where TCategory : NodeContent
	{
		private readonly ReferenceConverter _referenceConverter; 
		private readonly IContentRepository _contentRepository;
		private readonly ILanguageInformation _languageInformation;
		private readonly LanguageSelectorFactory _languageSelectorFactory;
		private readonly IChannelConfiguration _channelConfiguration;
		private readonly ICatalogCodeResolver _catalogCodeResolver;
		private readonly ILogMessageBuilder _logMessageBuilder;
		private readonly ILogger _logger;
		/// <summary>
		/// Set by Initialize on each Write enumeration; SetParent throws if it is used before that
		/// has run.
		/// </summary>
		private CatalogContent _catalog;
		
		public CategoryWriter(
			ReferenceConverter referenceConverter,
			IContentRepository contentRepository,
			ILanguageInformation languageInformation,
			LanguageSelectorFactory languageSelectorFactory,
			IChannelConfiguration channelConfiguration,
			ICatalogCodeResolver catalogCodeResolver,
			IStorefrontLoggerFactory loggerFactory,
			ILogMessageBuilder logMessageBuilder)
		{
			if (referenceConverter == null) { throw new ArgumentNullException("referenceConverter"); }
			if (contentRepository == null) { throw new ArgumentNullException("contentRepository"); }
			if (languageInformation == null) { throw new ArgumentNullException("languageInformation"); }
			if (languageSelectorFactory == null) { throw new ArgumentNullException("languageSelectorFactory"); }
			if (channelConfiguration == null) { throw new ArgumentNullException("channelConfiguration"); }
			if (catalogCodeResolver == null) { throw new ArgumentNullException("catalogCodeResolver"); }
			if (loggerFactory == null) { throw new ArgumentNullException("loggerFactory"); }
			if (logMessageBuilder == null) { throw new ArgumentNullException("logMessageBuilder"); }

			_referenceConverter = referenceConverter;
			_contentRepository = contentRepository;
			_languageInformation = languageInformation;
			_languageSelectorFactory = languageSelectorFactory;
			_channelConfiguration = channelConfiguration;
			_catalogCodeResolver = catalogCodeResolver;
			_logger = loggerFactory.ProgressLogger;
			_logMessageBuilder = logMessageBuilder;
		}
		
		public IEnumerable<TransformedItem<TCategorySetDto, IReadOnlyCollection<CategoryToSave<TCategory>>>> Write(
			ImportContext context, 
			IEnumerable<TransformedItem<TCategorySetDto, IReadOnlyCollection<CategoryToSave<TCategory>>>> transformedItems, IRuntimeProfilingItem profilingItem)
		{
			if (transformedItems == null) throw new ArgumentNullException("transformedItems");
			profilingItem.Monitor(() => Initialize());
			foreach (var transformed in transformedItems)
			{
				var categoryToSaveCollection = transformed.Target;
				// Maps each record id to the reference returned by its save. It is rebuilt for
				// every transformed item, so parents are never looked up across items.
				var categoryLinks = new Dictionary<long, ContentReference>();

				foreach (var category in categoryToSaveCollection)
				{
					profilingItem.MonitorStep(() =>
					{
						var node = category.Node;

						SetParent(categoryLinks, category, node);

						var contentReference = SaveCategory(node);
						_logger.Information(_logMessageBuilder.Save(node));
						// Add throws on a record id repeated within one item, after that category
						// has already been saved.
						categoryLinks.Add(category.RecordId, contentReference);
					});
				}

				yield return transformed;
			}
		}

		private void SetParent(IDictionary<long, ContentReference> categoryLinks, CategoryToSave<TCategory> item, TCategory node)
		{
			// When no saved parent is found for this record, the node goes under the catalog. For
			// example, a top-level category, or a child listed before its parent, lands at the
			// catalog root.
			var parentContentReference = categoryLinks.GetValueOrDefault(item.ParentCategory) ?? _catalog.ContentLink;
			// The work id is ignored, so a node already under the right parent is left untouched.
			if (parentContentReference.CompareToIgnoreWorkID(node.ParentLink))
			{
				return;
			}

			// A node with a non-empty ContentLink already exists and is moved in the repository. A
			// new node only gets ParentLink set, which takes effect when it is saved.
			if (IsExisting(node))
			{
				_contentRepository.Move(node.ContentLink, parentContentReference, EPiServer.Security.AccessLevel.NoAccess, EPiServer.Security.AccessLevel.NoAccess);
			}
			node.ParentLink = parentContentReference;
		}

		private static bool IsExisting(TCategory node)
		{
			return !node.ContentLink.IsEmpty();
		}

		private void Initialize()
		{
			var rootLink = _referenceConverter.GetRootLink();
			var languageSelector = _languageSelectorFactory.Create(_languageInformation.DefaultLanguage);
			// First picks the root's child catalog whose name equals the resolved store code,
			// using a case-sensitive match. It throws if there is no such catalog.
			_catalog = _contentRepository.GetChildren<CatalogContent>(rootLink, languageSelector.Language).First(x => x.Name.Equals(_catalogCodeResolver.ResolveCode(_channelConfiguration.StoreId)));
		}

		protected virtual ContentReference SaveCategory(TCategory category)
		{
			// ForceCurrentVersion saves over the current version. The method is virtual, so
			// subclasses can change how nodes are stored.
			return _contentRepository.Save(category, EPiServer.DataAccess.SaveAction.ForceCurrentVersion, EPiServer.Security.AccessLevel.NoAccess);
		}
	}
}
