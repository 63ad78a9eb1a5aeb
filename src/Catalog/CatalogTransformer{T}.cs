/*
 * Maps each incoming online channel to the catalog that represents it, either as a writable clone
 * of an existing root-level catalog or as a new default one. Transform does its setup eagerly: it
 * builds the language selector for the default language, finds the catalog root and loads every
 * child catalog of type T into a lookup by name. The per-item work is deferred through Select and
 * runs only as the result is enumerated. At that point it reads the shared selector field.
 */
using Prinerio.Storefront.Connector.Diagnostics;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Catalog
{
	public class CatalogTransformer<T> : ITransformer<OnlineChannelDto, T> where T : CatalogContent
	{
		private readonly ReferenceConverter _referenceConverter;
		private readonly IContentRepository _contentRepository;
		private readonly ILanguageInformation _languageInformation;
		private readonly LanguageSelectorFactory _languageSelectorFactory;
		private readonly ICatalogCodeResolver _catalogCodeResolver;
		/// <summary>
		/// Transform sets this field and TransformItem reads it, so TransformItem relies on
		/// Transform having run first.
		/// </summary>
		private ILanguageSelector _languageSelector;

		public CatalogTransformer(ReferenceConverter referenceConverter, IContentRepository contentRepository, ILanguageInformation languageInformation, LanguageSelectorFactory languageSelectorFactory, ICatalogCodeResolver catalogCodeResolver)
		{
			if (referenceConverter == null)
			{
				throw new ArgumentNullException("referenceConverter");
			}
			if (contentRepository == null)
			{
				throw new ArgumentNullException("contentRepository");
			}
			if (languageInformation == null)
			{
				throw new ArgumentNullException("languageInformation");
			}
			if(languageSelectorFactory == null)
			{
				throw new ArgumentNullException("languageSelectorFactory");
			}
			if (catalogCodeResolver == null)
			{
				throw new ArgumentNullException("catalogCodeResolver");
			}

			_referenceConverter = referenceConverter;
			_contentRepository = contentRepository;
			_languageInformation = languageInformation;
			_languageSelectorFactory = languageSelectorFactory;
			_catalogCodeResolver = catalogCodeResolver;
		}

		public IEnumerable<TransformedItem<OnlineChannelDto, T>> Transform(ImportContext context, IEnumerable<OnlineChannelDto> items, IRuntimeProfilingItem profilingItem)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}
			var rootLink = profilingItem.Monitor(() =>
			{
				_languageSelector = _languageSelectorFactory.Create(_languageInformation.DefaultLanguage);
				return _referenceConverter.GetRootLink();
			});

			var nodes = profilingItem.Monitor(() =>
			{
				// The lookup is keyed by catalog name ignoring case, so two catalogs whose names
				// differ only in case make ToDictionary throw.
				return _contentRepository.GetChildren<T>(rootLink, _languageSelector.Language).ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase);
			});

			return items.Select(onlineChannel => profilingItem.MonitorStep(() => TransformItem(nodes, onlineChannel, rootLink)));
		}

		private TransformedItem<OnlineChannelDto, T> TransformItem(IReadOnlyDictionary<string, T> nodes, OnlineChannelDto onlineChannel, ContentReference rootLink)
		{
			// The resolved code is the key matched against catalog names. It also becomes the name
			// of any new catalog, so a later import finds that catalog again.
			var code = _catalogCodeResolver.ResolveCode(onlineChannel.RecordId.ToString());

			T existingNode;
			if (nodes.TryGetValue(code, out existingNode))
			{
				// Loaded content is read-only, so a writable clone is needed before the item can
				// be modified and saved.
				return TransformedItem.Create(onlineChannel, (T)existingNode.CreateWritableClone());
			}

			var newNode = _contentRepository.GetDefault<T>(rootLink, _languageSelector.Language);
			newNode.Name = code;
			return TransformedItem.Create(onlineChannel, newNode);
		}
	}
}
