/*
 * Persists string key/value pairs as StorefrontKeyStorage records in an EPiServer dynamic data
 * store. A lookup scans the records for the first one with a matching key. Set updates that
 * record, or creates one when none exists, and then saves it, so each key maps to a single record.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Data.Dynamic;

namespace Prinerio.Storefront.Connector.Settings
{
    public class KeyValueStorage : IKeyValueStorage
    {
        private readonly DynamicDataStore _dynamicDataStore;

        public KeyValueStorage(DynamicDataStoreFactory dynamicDataStoreFactory)
        {
            _dynamicDataStore = dynamicDataStoreFactory.CreateStore(typeof(StorefrontKeyStorage));
        }

        private StorefrontKeyStorage GetStorage(string key)
        {
            return _dynamicDataStore.Items<StorefrontKeyStorage>().FirstOrDefault(x => x.Key == key);
        }

        public string Get(string key)
        {
            return GetStorage(key)?.Value;
        }

        public Dictionary<string, string> GetAll()
        {
            // ToDictionary throws if two records share a key, so GetAll relies on Set reusing the
            // existing record for a key.
            return _dynamicDataStore.Items<StorefrontKeyStorage>().ToDictionary(storefrontKeyStorage => storefrontKeyStorage.Key,
                storefrontKeyStorage => storefrontKeyStorage.Value);
        }

        public void Set(string key, string value)
        {
            var storage = GetStorage(key) ?? new StorefrontKeyStorage {Key = key};
            storage.Value = value;
            _dynamicDataStore.Save(storage);
        }

        public void ClearAllKeys()
        {
            _dynamicDataStore.DeleteAll();
        }
    }
}
