/*
 * Contract for one product variation: variant id, product number, color, size, style,
 * configuration, and its default properties as a read-only sequence.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IVariationDto
    {
        string DistinctProductVariantId { get; set; }
        string ProductNumber { get; set; }
        string Color { get; set; }
        string Size { get; set; }
        string Style { get; set; }
        string Configuration { get; set; }
        IEnumerable<IPropertyDto> DefaultProductVariationProperties { get; }
    }
}
