/*
 * Holds a fixed initialization flag that is set once in the constructor and cannot change
 * afterwards.
 */
using Prinerio.Storefront.Connector.Catalog;

namespace Prinerio.Storefront.Connector
{
    internal class StorefrontInitializationStatus : IStorefrontInitializationStatus
    {
        public StorefrontInitializationStatus(bool isInitialized)
        {
            IsInitialized = isInitialized;
        }

        public bool IsInitialized { get; }
    }
}
