using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Settings
{
    public interface IKeyValueStorage
    {
        string Get(string name);
        Dictionary<string, string> GetAll();
        void Set(string name, string value);
        void ClearAllKeys();
    }
}
