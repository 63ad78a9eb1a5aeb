/*
 * Matches each staged price deletion to an existing catalog price so it can be removed. Deletions
 * are split into chunks of the configured paging size. For each chunk, the content references for
 * all candidate codes are fetched in one lookup, and each deletion is then resolved against that
 * map and the prices listed for its content. A deletion with no matching content or price produces
 * null and is dropped before results leave Transform.
 */
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using Prinerio.Storefront.Connector.Common.Catalog;
using Mediachase.Commerce.Pricing;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class PriceDeletionTransformer<TPriceDeletionDto> : ITransformer<TPriceDeletionDto, PriceToDelete>
        where TPriceDeletionDto : IPriceDeletetionDto
    {
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly IPipelineSettings _pipelineSettings;
        private readonly IPriceDetailService _priceDetailService;
        private readonly IVariationCodeResolver _variationCodeResolver;
        private readonly ReferenceConverter _referenceConverter;

        public PriceDeletionTransformer(
            IPipelineSettings pipelineSettings,
            IPriceDetailService priceDetailService,
            IVariationCodeResolver variationCodeResolver,
            IProductCodeResolver productCodeResolver,
            ReferenceConverter referenceConverter)
        {
            _productCodeResolver = productCodeResolver ?? throw new ArgumentNullException(nameof(productCodeResolver));
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            _priceDetailService = priceDetailService ?? throw new ArgumentNullException(nameof(priceDetailService));
            _variationCodeResolver = variationCodeResolver ?? throw new ArgumentNullException(nameof(variationCodeResolver));
            _referenceConverter = referenceConverter ?? throw new ArgumentNullException(nameof(referenceConverter));
        }

        /// <summary>
        /// The reference lookup runs once per chunk built from the paging size, not once per
        /// deletion.
        /// </summary>
        public IEnumerable<TransformedItem<TPriceDeletionDto, PriceToDelete>> Transform(ImportContext context, IEnumerable<TPriceDeletionDto> items, IRuntimeProfilingItem profilingItem)
        {
            return items
                .ToChunks(_pipelineSettings.PagingSize)
                .SelectMany(deletions => TransformChunk(deletions, profilingItem))
                .Where(item => item != null);
        }

        private IEnumerable<TransformedItem<TPriceDeletionDto, PriceToDelete>> TransformChunk(IReadOnlyCollection<TPriceDeletionDto> deletions, IRuntimeProfilingItem profilingItem)
        {
            // The lookup is done once, before the loop, so every deletion in the chunk shares the
            // same code-to-reference map.
            var contentLinks = profilingItem.Monitor(() => GetContentReferences(deletions));
            
            foreach (var priceDeletion in deletions)
            {
                yield return profilingItem.MonitorStep(() => TransformPrice(priceDeletion, contentLinks));
            }
        }

        private IDictionary<string, ContentReference> GetContentReferences(IReadOnlyCollection<TPriceDeletionDto> priceDeletions)
        {
            // Each record id is resolved both as a variation code and as a product code, because
            // TransformPrice may match either one.
            var variationCodes = priceDeletions.Select(priceDeletion => _variationCodeResolver.ResolveCode(priceDeletion.RecordId));
            var productCodes = priceDeletions.Select(priceDeletion => _productCodeResolver.ResolveCode(priceDeletion.RecordId));

            // Distinct removes repeats, for example when two deletions share a record id or both
            // resolvers return the same code.
            var codes = variationCodes.Concat(productCodes).Distinct();

            return _referenceConverter.GetContentLinks(codes);
        }

        private TransformedItem<TPriceDeletionDto, PriceToDelete> TransformPrice(TPriceDeletionDto priceDeletion, IDictionary<string, ContentReference> contentLinks)
        {
            string variationCode = _variationCodeResolver.ResolveCode(priceDeletion.RecordId);
            string productCode = _productCodeResolver.ResolveCode(priceDeletion.RecordId);

            // The variation code wins, and the product code is tried only when the map has no
            // entry for the variation code.
            if (contentLinks.TryGetValue(variationCode, out var contentReference) || contentLinks.TryGetValue(productCode, out contentReference))
            {
                // Only the first listed price that PriceIsEqual accepts is taken, so several
                // prices sharing a code still give one deletion for this record.
                var price = _priceDetailService.List(contentReference)
                    .FirstOrDefault(value => PriceIsEqual(priceDeletion, value));

                if (price != null)
                {
                    return new TransformedItem<TPriceDeletionDto, PriceToDelete>(
                        priceDeletion,
                        new PriceToDelete
                        {
                            Price = price
                        });
                }
            }

            // Null means no content reference or no matching price was found, and Transform
            // filters these out.
            return null;
        }

        /// <summary>
        /// Override this to tighten the match. The default compares only the price code and ignores
        /// every other field of the price.
        /// </summary>
        protected virtual bool PriceIsEqual(TPriceDeletionDto deletion, IPriceDetailValue price)
        {
            return deletion.PriceCode == price.CustomerPricing.PriceCode;
        }
    }
}
