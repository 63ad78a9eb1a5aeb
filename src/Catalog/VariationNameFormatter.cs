/*
 * Builds a variation's display name from its product name plus any non-blank color, size, style
 * and configuration, in that order.
 */
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class VariationNameFormatter : IVariationNameFormatter
    {
        public string FormatVariationName<TVariationDto, TProductDto>(TVariationDto variation, TProductDto product)
            where TVariationDto : IVariationDto
            where TProductDto : IProductDto
        {
            var variantNamePartContainers = new[]
            {
                variation.Color,
                variation.Size,
                variation.Style,
                variation.Configuration
            };
            // Example: product "Shirt" with color "Red", a blank size, a null style and
            // configuration "Slim" gives "Shirt - Red, Slim", and with all four blank the result
            // is just "Shirt".
            var variantNameParts = variantNamePartContainers.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();

            if (variantNameParts.Length == 0)
            {
                return product.ProductName;
            }

            return string.Format("{0} - {1}", product.ProductName, string.Join(", ", variantNameParts));
        }
    }
}
