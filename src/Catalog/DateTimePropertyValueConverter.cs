/*
 * Converts a date-typed import value into a DateTime, but only when the target property also holds
 * a date.
 */
using System;
using System.Globalization;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Core;
using EPiServer.Framework;

namespace Prinerio.Storefront.Connector.Catalog
{
  public class DateTimePropertyValueConverter : IPropertyValueConverter
  {
    public bool CanConvert(IPropertyDto propertyDto, PropertyData epiProperty)
    {
      return propertyDto.PropertyType == PropertyType.Date && epiProperty.Type == PropertyDataType.Date;
    }

    public object Convert(IPropertyDto propertyDto, PropertyData epiProperty)
    {
      // Invariant culture keeps string parsing independent of the server's regional settings.
      return System.Convert.ToDateTime(propertyDto.Value, CultureInfo.InvariantCulture);
    }
  }
}
