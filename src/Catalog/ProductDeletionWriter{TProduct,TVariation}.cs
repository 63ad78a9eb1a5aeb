/*
 * Deletes catalog products and their variations in chunks of 100. Write hands each chunk to a
 * background task, but it first waits for the previous task, so only one chunk is deleted at a
 * time while the next one is read from the input. Delete removes each item's variations before its
 * product and logs every removal.
 */
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Logging;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Logging;
using EPiServer.Security;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductDeletionWriter<TProduct, TVariation> : IWriter<EntityToDelete<TProduct, TVariation>>
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        private readonly IContentRepository _contentRepository;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly ILogger _logger;

        public ProductDeletionWriter(
            IContentRepository contentRepository,
            IStorefrontLoggerFactory loggerFactory,
            ILogMessageBuilder logMessageBuilder)
        {
            if (contentRepository == null) throw new ArgumentNullException("contentRepository");
            if (loggerFactory == null) throw new ArgumentNullException("loggerFactory");
            if (logMessageBuilder == null) throw new ArgumentNullException("logMessageBuilder");

            _contentRepository = contentRepository;
            _logMessageBuilder = logMessageBuilder;
            _logger = loggerFactory.ProgressLogger;
        }

        public void Write(ImportContext context, IEnumerable<EntityToDelete<TProduct, TVariation>> items,
            IRuntimeProfilingItem profilingItem)
        {
            if (items == null) throw new ArgumentNullException("items");

            // Holds the task for the chunk in progress. It stays null when items is empty, so both
            // waits are skipped.
            var task = default(Task);
            foreach (var chunk in items.ToChunks(100))
            {
                // Waiting here keeps the deletions in sequence. If the previous chunk failed, Wait
                // throws an AggregateException and no further chunks are started.
                if (task != null) task.Wait();
                task = Task.Run(() => Delete(chunk, context.Language, profilingItem));
            }

            // Write returns only after the last chunk finishes, and any failure in that chunk
            // reaches the caller.
            if (task != null) task.Wait();
        }

        private void Delete(
            IEnumerable<EntityToDelete<TProduct, TVariation>> items,
            string language,
            IRuntimeProfilingItem profilingItem)
        {
            foreach (var item in items)
            {
                profilingItem.MonitorStep(() =>
                {
                    if (item.Variations != null)
                        foreach (var variation in item.Variations)
                        {
                            // Deletion is forced, and AccessLevel.NoAccess asks for no access
                            // rights on the content. Variations are removed first, then the
                            // product.
                            _contentRepository.Delete(variation.ContentLink, true, AccessLevel.NoAccess);
                            _logger.Information(_logMessageBuilder.Delete(variation));
                        }

                    if (item.Product != null)
                    {
                        _contentRepository.Delete(item.Product.ContentLink, true, AccessLevel.NoAccess);
                        _logger.Information(_logMessageBuilder.Delete(item.Product));
                    }
                });
            }
        }
    }
}
