/*
 * Feeds a license string given at construction to the Rhino.Licensing validator base, which reads
 * it, and can replace it, through the overridden License property.
 */
namespace Prinerio.Storefront.Connector.Licensing;

using System.Security.Cryptography;
using Rhino.Licensing;

internal class CustomLicenseValidator : AbstractLicenseValidator
{
    private string _license;

    public CustomLicenseValidator(string publicKey, string license, bool enableDiscovery = true)
        : base(publicKey, enableDiscovery)
    {
        _license = license;
    }

    protected override string License
    {
        get { return _license; }
        set { _license = value; }
    }
}
