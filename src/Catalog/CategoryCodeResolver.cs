using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryCodeResolver : ICategoryCodeResolver
    {
        private readonly IChannelConfiguration _channelConfiguration;

        public CategoryCodeResolver(IChannelConfiguration channelConfiguration)
        {
            _channelConfiguration = channelConfiguration;
        }

        public string ResolveCode(string id)
        {
            return id + "_" + _channelConfiguration.StoreId;
        }

        public string ResolveRecordId(string code)
        {
            return code.Replace("_" + _channelConfiguration.StoreId, string.Empty);
        }
    }
}
