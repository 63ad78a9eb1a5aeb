/*
 * Turns incoming product records into product content to save, working through them in chunks of
 * up to ChunkSize. Transform loads the first catalog under the root and a language selector once
 * per call and keeps them in fields. TransformChunk and GetVariations read those fields later, so
 * the returned lazy sequence should be enumerated before Transform runs again on the same
 * instance. Each chunk loads its existing products in one batch into a lookup keyed by code, then
 * transforms each record as a profiled step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Extensions;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector.Catalog
{
	public partial class ProductTransformer<TProduct, TVariation> : ITransformer<ProductDto, ProductToSave<TProduct, TVariation>>
		where TProduct : ProductContent
		where TVariation : VariationContent
	{
		private readonly ReferenceConverter _referenceConverter;
		private readonly IContentRepository _contentRepository;
		private readonly IProductCodeResolver _productResolver;
		private readonly IVariationCodeResolver _variationResolver;
		private readonly LanguageSelectorFactory _languageSelectorFactory;

		/// <summary>
		/// These three fields are set by Transform and shared by every chunk it yields.
		/// </summary>
		private CatalogContent _catalog;
		private ILanguageSelector _languageSelector;
		private IRuntimeProfilingItem _profilingItem;

		public ProductTransformer(ReferenceConverter referenceConverter, IContentRepository contentRepository, IProductCodeResolver productResolver, IVariationCodeResolver variationResolver, LanguageSelectorFactory languageSelectorFactory)
		{
			if (referenceConverter == null)
			{
				throw new ArgumentNullException("referenceConverter");
			}

			if (contentRepository == null)
			{
				throw new ArgumentNullException("contentRepository");
			}

			if (productResolver == null)
			{
				throw new ArgumentNullException("productResolver");
			}

			if (variationResolver == null)
			{
				throw new ArgumentNullException("variationResolver");
			}

			if (languageSelectorFactory == null)
			{
				throw new ArgumentNullException("languageSelectorFactory");
			}

			_referenceConverter = referenceConverter;
			_contentRepository = contentRepository;
			_productResolver = productResolver;
			_variationResolver = variationResolver;
			_languageSelectorFactory = languageSelectorFactory;
		}

		/// <summary>
		/// Sets how many products TransformChunk looks up with a single GetItems call.
		/// </summary>
		private const int ChunkSize = 100;

		public IEnumerable<TransformedItem<ProductDto, ProductToSave<TProduct, TVariation>>> Transform(ImportContext context, IEnumerable<ProductDto> items, IRuntimeProfilingItem profilingItem)
		{
			_profilingItem = profilingItem;
			_profilingItem.Monitor(() =>
			{
				var catalogLink = _referenceConverter.GetRootLink();
				_languageSelector = _languageSelectorFactory.Create(context.Language);
				// First() throws InvalidOperationException if the root has no catalog children;
				// otherwise the first catalog child is used.
				_catalog = _contentRepository.GetChildren<CatalogContent>(catalogLink, _languageSelector.Language).First();
			});

			// SelectMany is deferred, so no chunk is read or transformed until the caller
			// enumerates the result.
			return items.ToChunks(ChunkSize).SelectMany(TransformChunk);
		}

		private IEnumerable<TransformedItem<ProductDto, ProductToSave<TProduct, TVariation>>> TransformChunk(IReadOnlyCollection<ProductDto> products)
		{
			var existingProducts = _profilingItem.Monitor(() =>
			{
				// Records with no existing content get an empty link and are dropped. Distinct
				// stops a product from being loaded twice when two records resolve to the same
				// link.
				var existingProductLinks = products
					.Select(product => _productResolver.ResolveCode(product.RecordId))
					.Select(code => _referenceConverter.GetContentLink(code))
					.Where(link => !link.IsEmpty())
					.Distinct();
				// ToDictionary throws if two loaded products have codes that differ only in letter
				// case, because the comparer ignores case.
				return _contentRepository.GetItems(existingProductLinks, _languageSelector.Language).Cast<TProduct>().ToDictionary(product => product.Code, StringComparer.OrdinalIgnoreCase);
			});

			// This is also deferred, and every product in the chunk shares one existingProducts
			// lookup.
			return products.Select(product =>
				_profilingItem.MonitorStep(() => TransformProduct(product, existingProducts)));
		}

		/// <summary>
		/// Uses the same lookup pattern as TransformChunk, but for the given variations only, with
		/// no chunking, and runs eagerly through ToArray.
		/// </summary>
		private IReadOnlyCollection<TVariation> GetVariations(ICollection<VariationDto> variations)
		{
			var existingVariationsLinks = variations
					.Select(variant => _variationResolver.ResolveCode(variant.DistinctProductVariantId))
					.Select(code => _referenceConverter.GetContentLink(code))
					.Where(link => !link.IsEmpty())
					.Distinct();
			// Variation codes are matched without regard to letter case, and a case-only duplicate
			// makes ToDictionary throw.
			var existingVariations = _contentRepository.GetItems(existingVariationsLinks, _languageSelector.Language).Cast<TVariation>().ToDictionary(variation => variation.Code, StringComparer.OrdinalIgnoreCase);

			return variations.Select(variation => TransformVariation(variation, existingVariations)).ToArray();
		}
	}
}
