/*
 * Converts EmulatedNumber import values into Int32 when the target property holds a number.
 */
using System.Globalization;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Core;
using EPiServer.Framework;

namespace Prinerio.Storefront.Connector.Catalog
{
  public class IntegerPropertyValueConverter : IPropertyValueConverter
  {
    public bool CanConvert(IPropertyDto propertyDto, PropertyData epiProperty)
    {
      return propertyDto.PropertyType == PropertyType.EmulatedNumber && epiProperty.Type == PropertyDataType.Number;
    }

    public object Convert(IPropertyDto propertyDto, PropertyData epiProperty)
    {
      // Invariant culture is used; a string with a fractional part such as "3.5" throws
      // FormatException rather than rounding.
      return System.Convert.ToInt32(propertyDto.Value, CultureInfo.InvariantCulture);
    }
  }
}
