/*
 * Reports import results for staging documents back to the product listing repository.
 * MarkDocumentsAsProcessed collects the serialized listings of product documents and marks them
 * all as successful in one call. StoreDeletionListings reads the product documents of one
 * language, groups their variant ids by catalog id and stores each group as published ids. Both
 * methods deserialize each document's Data with the injected serializer and run their work under
 * the given profiling item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector
{
    /// <summary>
    /// The default implementation of the progress status updater
    /// </summary>
    public class ProgressStatusUpdater : IProgressStatusUpdater
    {
        private readonly IProductListingRepository _productListingRepository;
        private readonly ISerializer _serializer;

        public ProgressStatusUpdater(IProductListingRepository productListingRepository, ISerializer serializer)
        {
            if (productListingRepository == null)
            {
                throw new ArgumentNullException("productListingRepository");
            }

            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }

            _productListingRepository = productListingRepository;
            _serializer = serializer;
        }

        public void MarkDocumentsAsProcessed(IReadOnlyCollection<StagingDocument> results, IRuntimeProfilingItem profilingItem)
        {
            // Non-product documents and products with a null SerializedListings are dropped.
            // ToArray makes the deserialization happen inside the monitored call.
            string[] listings = profilingItem.Monitor(() => results.Select(GetSerializedListings).Where(x => x != null).ToArray());

            // When nothing remains, the repository is not called at all.
            if (listings.Length > 0)
            {
                profilingItem.Monitor(() => _productListingRepository.MarkListingsAsSuccess(listings));
            }
        }

        public void StoreDeletionListings(IReadOnlyCollection<StagingDocument> results, string language,  IRuntimeProfilingItem profilingItem)
        {
            profilingItem.MonitorStep(() =>
            {

                // Lazy query, evaluated by the foreach inside this step. Example with language
                // "en": two "EN" products with catalog id C and variants [v1, v2] and [v3] give
                // one group C with [v1, v2, v3], while a "de" product is skipped.
                IEnumerable<GroupedByChannel<string, IEnumerable<string>>> groupedByChannels =
                    results.Where(x => x.Type == StagingType.Product)
                        .Where(x => x.Language.Equals(language, StringComparison.OrdinalIgnoreCase))
                        .Select(x => _serializer.Deserialize<ProductDto>(x.Data))
                        .GroupBy(x => x.CatalogId)
                        .Select(x => new GroupedByChannel<string, IEnumerable<string>>(x.Key, x.SelectMany(y => y.Variations).Select(z => z.DistinctProductVariantId)));

                foreach (GroupedByChannel<string, IEnumerable<string>> groupedByChannel in groupedByChannels)
                {
                    _productListingRepository.StorePublishedIds(groupedByChannel.Group, language, groupedByChannel.Values);
                }
            });
        }

        private string GetSerializedListings(StagingDocument document)
        {
            if (document.Type != StagingType.Product)
            {
                return null;
            }

            // Only product documents reach this point, so Data is read as a ProductDto.
            ProductDto product = _serializer.Deserialize<ProductDto>(document.Data);

            return product.SerializedListings;
        }
    }
}
