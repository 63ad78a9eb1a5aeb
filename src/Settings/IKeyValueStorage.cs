/*
 * Stores string values by key. It can get one value or all of them, set one, or clear every key.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Settings
{
    public interface IKeyValueStorage
    {
        string Get(string key);
        Dictionary<string, string> GetAll();
        void Set(string key, string value);
        void ClearAllKeys();
    }
}
