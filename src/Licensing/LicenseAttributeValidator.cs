/*
 * Base for checks on license attributes: a subclass states its validation type, says whether it
 * applies to an attribute map, then validates that map and returns an error message when it fails.
 */
namespace Prinerio.Storefront.Connector.Licensing;

using System;
using System.Collections.Generic;

internal abstract class LicenseAttributeValidator
{
    internal abstract LicenseAttributeValidatorType ValidationType { get; }

    internal abstract bool ShouldValidate(IDictionary<string, string> attributes);

    internal abstract bool IsValid(IDictionary<string, string> attributes, out string error);

    protected IReadOnlyCollection<string> GetAttributeValues(string key, IDictionary<string, string> attributes)
    {
        // Splits one pipe-separated value, so "a|b" yields two entries; a key that is absent
        // throws KeyNotFoundException.
        return attributes[key].Split('|');
    }
}
