/*
 * After a batch is written, marks the serialized listings carried by each source item as
 * successful in the listing repository. It makes one monitored repository call per chunk of items.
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
	public class ListingsReporter<TSource, TTarget> : IReporter<TSource, TTarget> where TSource : IHasListings
	{
		private readonly IProductListingRepository _productListingRepository;
		private readonly IPipelineSettings _pipelineSettings;

		public ListingsReporter(IProductListingRepository productListingRepository, IPipelineSettings pipelineSettings)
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
		/// The private setter is never assigned in this class, so the value stays 0 unless a
		/// subclass overrides it, and Report then falls back to the pipeline setting.
		/// </summary>
		protected virtual int PagingSize { get; private set; }

		public void Report(ImportContext context, IEnumerable<TransformedItem<TSource, TTarget>> transformedItems, IRuntimeProfilingItem profilingItem)
		{
			// For example, a PagingSize of 0 with a pipeline setting of 500 gives a chunk size of
			// 500.
			int size = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;

			foreach (var items in transformedItems.ToChunks(size))
			{
				profilingItem.Monitor(() =>
				{
					var source = items.Select(x => x.Source);
					// ToArray evaluates the selection inside the monitored call, so the repository
					// receives an array rather than a deferred query.
					var listings = source.Select(y => y.SerializedListings).ToArray();

					_productListingRepository.MarkListingsAsSuccess(listings);
				});
			}
		}
	}
}
