/*
 * Records which products were published. For each chunk of written items, it groups the source
 * products by catalog and stores their record ids for the context's language, making one
 * repository call per catalog per chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector
{
	public class PublishedItemsReporter<TSource, TTarget> : IReporter<TSource, TTarget> where TSource : IProductDto
	{
		private readonly IProductListingRepository _productListingRepository;
		private readonly IPipelineSettings _pipelineSettings;

		public PublishedItemsReporter(IProductListingRepository productListingRepository, IPipelineSettings pipelineSettings)
		{
			if (productListingRepository == null)
			{
				throw new ArgumentNullException("productListingRepository");
			}
			if (pipelineSettings == null)
			{
				throw new ArgumentNullException("pipelineSettings");
			}

			_productListingRepository = productListingRepository;
			_pipelineSettings = pipelineSettings;
		}

		/// <summary>
		/// Not assigned in this class, so unless a subclass overrides it the value is 0 and the
		/// pipeline paging size is used.
		/// </summary>
		protected virtual int PagingSize { get; private set; }

		public void Report(ImportContext context, IEnumerable<TransformedItem<TSource, TTarget>> transformedItems, IRuntimeProfilingItem profilingItem)
		{
			int size = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;

			foreach (var items in transformedItems.ToChunks(size))
			{
				profilingItem.Monitor(() =>
				{
					var products = items.Select(item => item.Source);

					// Grouping is per chunk. Sources in catalogs 1, 1 and 2 give two calls:
					// catalog 1 with two ids and catalog 2 with one. A catalog spread over two
					// chunks is stored in two calls.
					foreach (var catalogGroup in products.GroupBy(product => product.CatalogId))
					{
						// The ids are passed as an unevaluated LINQ query over the group.
						var ids = catalogGroup.Select(x => x.RecordId);
						_productListingRepository.StorePublishedIds(catalogGroup.Key, context.Language, ids);
					}
				});
			}
		}
	}
}
