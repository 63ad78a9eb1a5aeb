/*
 * Converts Number and EmulatedNumber import values into decimals for target properties stored as
 * strings. CanConvert requires the source type, the String data type and a decimal or decimal?
 * value type all to match before Convert applies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Core;
using EPiServer.Framework;

namespace Prinerio.Storefront.Connector.Catalog
{
  public class DecimalPropertyValueConverter : IPropertyValueConverter
  {
    private static readonly HashSet<PropertyType> ValidPropertyTypes = new HashSet<PropertyType>
    {
        PropertyType.Number,
        PropertyType.EmulatedNumber
    };

    private static readonly HashSet<Type> ValidPropertyValueTypeTypes = new HashSet<Type>
    {
        typeof(decimal),
        typeof(decimal?)
    };

    public bool CanConvert(IPropertyDto propertyDto, PropertyData epiProperty)
    {
      // All three checks must hold. For example, a Number value aimed at a String property whose
      // value type is int is rejected.
      return ValidPropertyTypes.Contains(propertyDto.PropertyType) &&
             epiProperty.Type == PropertyDataType.String &&
             ValidPropertyValueTypeTypes.Contains(epiProperty.PropertyValueType);
    }

    public object Convert(IPropertyDto propertyDto, PropertyData epiProperty)
    {
      // Parsed with invariant culture, so a string "12.50" yields 12.50m whatever the server
      // culture.
      return System.Convert.ToDecimal(propertyDto.Value, CultureInfo.InvariantCulture);
    }
  }
}
