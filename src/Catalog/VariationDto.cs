/*
 * Variant of a product, identified by a distinct variant id and a product number, with color,
 * size, style, configuration and default properties.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;

    using Prinerio.Storefront.Connector.Common.Catalog;

    public class VariationDto : IVariationDto
    {
        public string DistinctProductVariantId { get; set; }

        public string ProductNumber { get; set; }

        public string Color { get; set; }

        public string Size { get; set; }

        public string Style { get; set; }

        public string Configuration { get; set; }

        public ICollection<PropertyDto> DefaultProductVariationProperties { get; set; }

        /// <summary>
        /// Returns the same properties collection, typed as IPropertyDto for the interface.
        /// </summary>
        IEnumerable<IPropertyDto> IVariationDto.DefaultProductVariationProperties => DefaultProductVariationProperties;
    }
}
