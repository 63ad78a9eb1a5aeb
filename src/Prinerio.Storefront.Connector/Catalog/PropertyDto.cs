namespace Prinerio.Storefront.Connector.Catalog
{
    public class PropertyDto
    {
        public string KeyName { get; set; }

        public object Value { get; set; }

        public PropertyType PropertyType { get; set; }
    }
}
