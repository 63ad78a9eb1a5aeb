/*
 * License kinds numbered from 1, so Standard is 2 up through Subscription at 5, and zero has no
 * name.
 */
namespace Prinerio.Storefront.Connector.Licensing
{
    public enum LicenseType
    {
        Trial = 1,
        Standard,
        Personal,
        Floating,
        Subscription
    }
}
