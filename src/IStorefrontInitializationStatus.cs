/*
 * Tells code inside this assembly whether the storefront has finished initializing; the flag is
 * read-only.
 */
namespace Prinerio.Storefront.Connector
{
    internal interface IStorefrontInitializationStatus
    {
        bool IsInitialized { get; }
    }
}
