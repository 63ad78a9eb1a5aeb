/*
 * Lists license kinds with explicit values one through five.
 */
namespace Prinerio.Storefront.Connector
{
    public enum LicenseType
	{
		Trial = 1,
		Standard = 2,
		Personal = 3,
		Floating = 4,
		Subscription = 5
	}
}
