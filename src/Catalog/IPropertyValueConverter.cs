/*
 * Converts a property DTO into a value for an EPiServer property; CanConvert tells whether Convert
 * applies to that pair.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Catalog
{
	public interface IPropertyValueConverter
	{
		bool CanConvert(IPropertyDto propertyDto, PropertyData epiProperty);

		object Convert(IPropertyDto propertyDto, PropertyData epiProperty);
	}
}
