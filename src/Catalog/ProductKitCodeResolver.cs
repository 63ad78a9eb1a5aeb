/*
 * Converts between product kit record IDs and catalog codes in the same way as products: it adds
 * or strips an underscore plus the channel's store ID.
 */
using System;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductKitCodeResolver : IProductKitCodeResolver
    {
        private readonly IChannelConfiguration _channelConfiguration;

        public ProductKitCodeResolver(IChannelConfiguration channelConfiguration)
        {
            _channelConfiguration = channelConfiguration;
        }

        public string ResolveCode(string id)
        {
            return id + "_" + _channelConfiguration.StoreId;
        }

        public string ResolveRecordId(string code)
        {
            var suffix = "_" + _channelConfiguration.StoreId;
            // With store ID "S", "K9_S" resolves to "K9". A code without that exact case-sensitive
            // suffix is returned as is.
            return code.EndsWith(suffix, StringComparison.Ordinal) ? code.Substring(0, code.Length - suffix.Length) : code;
        }
    }
}
