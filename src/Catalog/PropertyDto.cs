/*
 * One named property; Value is held as a plain object alongside its PropertyType.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using Prinerio.Storefront.Connector.Common.Catalog;

    public class PropertyDto : IPropertyDto
    {
        public string KeyName { get; set; }

        public object Value { get; set; }

        public PropertyType PropertyType { get; set; }
    }
}
