/*
 * Contract for a named, typed property value, all read-only.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IPropertyDto
    {
        string KeyName { get; }

        object Value { get; }

        PropertyType PropertyType { get; }
    }
}
