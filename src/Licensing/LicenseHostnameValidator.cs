/*
 * Passes a license only when at least one hostname reported by the site provider appears in the
 * license's pipe-separated Hostnames attribute, compared case-insensitively; it counts as a
 * Primary check.
 */
namespace Prinerio.Storefront.Connector.Licensing;

using System;
using System.Collections.Generic;
using System.Linq;

internal class LicenseHostnameValidator : LicenseAttributeValidator
{
    private readonly ISiteProvider _siteProvider;
    private const string Hostnames = $"{nameof(Hostnames)}";

    public LicenseHostnameValidator(ISiteProvider siteProvider)
    {
        _siteProvider = siteProvider;
    }

    internal override LicenseAttributeValidatorType ValidationType => LicenseAttributeValidatorType.Primary;

    internal override bool ShouldValidate(IDictionary<string, string> attributes)
    {
        // Skipped when there is no site provider or no Hostnames entry, which also keeps IsValid
        // from reading a key that is absent.
        return _siteProvider != null && attributes.ContainsKey(Hostnames);
    }

    internal override bool IsValid(IDictionary<string, string> attributes, out string error)
    {
        if (!AnyValidHostname(attributes))
        {
            error = $"Invalid hostname in your Prinerio Storefront license file";
            return false;
        }

        error = null;
        return true;
    }

    private bool AnyValidHostname(IDictionary<string, string> attributes)
    {
        var validHostnames = GetAttributeValues(Hostnames, attributes);

        // For example, Hostnames "a.test|B.test" with site hostnames ["b.test"] passes; an empty
        // list of site hostnames never passes.
        return _siteProvider.GetAllHostnames().Any(hostname => validHostnames.Contains(hostname, StringComparer.OrdinalIgnoreCase));
    }
}
