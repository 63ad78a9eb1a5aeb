/*
 * Keeps a two-way map between a variation id and an ordered tuple of string ids, so a bundle
 * variation and its component ids can be looked up from either side. The map is built once in a
 * constructor, either from a product kit's map or from JSON that ToJson produced earlier, and is
 * not changed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Helpers;
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class BundleConfigurationService
    {
        /// <summary>
        /// Keyed by variation id. An absent source map gives an empty dictionary, never null, so
        /// the lookups below need no null check.
        /// </summary>
        private readonly IDictionary<string, IEnumerable<string>> _productKitToVariationMap;

        public BundleConfigurationService(IProductKitDto productKit)
        {
            if (productKit.ProductKitToVariationMap != null && productKit.ProductKitToVariationMap.Any())
            {
                // Keys and tuple elements are turned into strings with the invariant culture. If
                // two source keys format to the same string, ToDictionary throws
                // ArgumentException.
                _productKitToVariationMap = productKit.ProductKitToVariationMap.ToDictionary(
                    k => k.Key.ToString(CultureInfo.InvariantCulture),
                    v => v.Value.Select(x => x.ToString(CultureInfo.InvariantCulture)));
            }
            else
            {
                _productKitToVariationMap = new Dictionary<string, IEnumerable<string>>();
            }
        }

        public BundleConfigurationService(IBundleConfiguration bundleConfiguration)
        {
            if (bundleConfiguration.ProductKitToVariationMapJson != null)
            {
                // Expects the shape that ToJson writes, an object of string keys to string arrays.
                _productKitToVariationMap = Json.Decode<Dictionary<string, IEnumerable<string>>>(bundleConfiguration.ProductKitToVariationMapJson);
            }
            else
            {
                _productKitToVariationMap = new Dictionary<string, IEnumerable<string>>();
            }
        }

        /// <summary>
        /// Returns null, not an empty sequence, when the variation id is unknown.
        /// </summary>
        public IEnumerable<string> GetTupleFromVariationId(string variationId)
        {
            IEnumerable<string> tuple;
            if (!_productKitToVariationMap.TryGetValue(variationId, out tuple))
            {
                return null;
            }

            return tuple;
        }

        public string GetVariationIdFromTuple(IEnumerable<string> tuple)
        {
            // Scans every entry in order and compares element by element, so order matters:
            // ["1","2"] does not match ["2","1"]. With no match, FirstOrDefault gives a default
            // pair whose Key is null.
            return _productKitToVariationMap.FirstOrDefault(x => x.Value.SequenceEqual(tuple)).Key;
        }

        public string ToJson()
        {
            return Json.Encode(_productKitToVariationMap);
        }
    }
}
