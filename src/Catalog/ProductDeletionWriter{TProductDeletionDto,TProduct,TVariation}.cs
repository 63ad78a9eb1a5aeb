/*
 * Deletes the catalog entries that each transformed deletion record carries and passes the records
 * on unchanged. Write is an iterator, so deletions happen only as the caller enumerates its
 * result, one record at a time. Every listed product is deleted first, then the variation if
 * present, all inside one profiling step.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Logging;
using EPiServer.Security;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Logging;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductDeletionWriter<TProductDeletionDto, TProduct, TVariation> : IWriter<TProductDeletionDto, EntityToDelete<TProduct, TVariation>>
        where TProductDeletionDto : IProductDeletionDto
        where TProduct : EPiServer.Commerce.Catalog.ContentTypes.ProductContent
        where TVariation : EPiServer.Commerce.Catalog.ContentTypes.VariationContent
    {
        private readonly IContentRepository _contentRepository;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly ILogger _logger;

        public ProductDeletionWriter(IContentRepository contentRepository, IStorefrontLoggerFactory loggerFactory, ILogMessageBuilder logMessageBuilder)
        {
            if (contentRepository == null)
            {
                throw new System.ArgumentNullException(nameof(contentRepository));
            }

            if (loggerFactory == null)
            {
                throw new System.ArgumentNullException(nameof(loggerFactory));
            }

            if (logMessageBuilder == null)
            {
                throw new System.ArgumentNullException(nameof(logMessageBuilder));
            }

            _contentRepository = contentRepository;
            _logMessageBuilder = logMessageBuilder;
            _logger = loggerFactory.ProgressLogger;
        }

        public IEnumerable<TransformedItem<TProductDeletionDto, EntityToDelete<TProduct, TVariation>>> Write(ImportContext context, IEnumerable<TransformedItem<TProductDeletionDto, EntityToDelete<TProduct, TVariation>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new System.ArgumentNullException(nameof(transformedItems));
            }

            // The null check above also waits for the first enumeration, since Write is an
            // iterator.
            foreach (var transformedItem in transformedItems)
            {
                var entity = transformedItem.Target;
                profilingItem.MonitorStep(() =>
                {
                    foreach (var product in entity.Products)
                    {
                        try
                        {
                            DeleteProduct(product);
                            // Logged only after the delete returns, so a skipped entry leaves no
                            // log line.
                            _logger.Information(_logMessageBuilder.Delete(product));
                        }
                        catch (ContentNotFoundException) { }
                    }
                    // Product-only records carry a null variation, which is skipped here.
                    if (entity.Variation != null)
                    {
                        try
                        {
                            DeleteVariation(entity.Variation);
                            _logger.Information(_logMessageBuilder.Delete(entity.Variation));
                        }
                        catch (ContentNotFoundException) { }
                    }
                });
                // Each record is yielded after its deletions complete, so consumers see it only
                // once its entries are removed or skipped.
                yield return transformedItem;
            }
        }

        /// <summary>
        /// Virtual so a subclass can change how a variation is removed. The default passes true for
        /// forceDelete and AccessLevel.NoAccess as the required access level.
        /// </summary>
        protected virtual void DeleteVariation(TVariation variation)
        {
            _contentRepository.Delete(variation.ContentLink, true, AccessLevel.NoAccess);
        }
        
        protected virtual void DeleteProduct(TProduct product)
        {
            _contentRepository.Delete(product.ContentLink, true, AccessLevel.NoAccess);
        }
    }
}
