/*
 * Key/value record stored through EPiServer's Dynamic Data Store, with an Identity as its store
 * id.
 */
using EPiServer.Data;
using EPiServer.Data.Dynamic;

namespace Prinerio.Storefront.Connector.Settings
{
    public class StorefrontKeyStorage : IDynamicData
    {
        public Identity Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
