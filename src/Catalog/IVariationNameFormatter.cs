/*
 * Builds a name string for a variation from its variation DTO and product DTO. It is generic over
 * the concrete DTO types.
 */
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IVariationNameFormatter
	{
		string FormatVariationName<TVariationDto, TProductDto>(TVariationDto variation, TProductDto product)
			where TVariationDto : IVariationDto
			where TProductDto : IProductDto;
	}
}
