namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;

    public class VariationDto
    {
        public long DistinctProductVariantId { get; set; }

        public string ProductNumber { get; set; }

        public string Color { get; set; }

        public string Size { get; set; }

        public string Style { get; set; }

        public string Configuration { get; set; }

        public ICollection<PropertyDto> DefaultProductVariationProperties { get; set; }
    }
}
