/*
 * Converts an incoming Decimal property value to a decimal for Episerver properties that hold
 * String data. All three conditions in CanConvert must hold, including a value type of decimal or
 * nullable decimal.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Core;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class LongPropertyValueConverter : IPropertyValueConverter
    {
        private static readonly HashSet<Type> ValidPropertyValueTypeTypes = new HashSet<Type>
        {
            typeof (decimal),
            typeof (decimal?)
        };

        public bool CanConvert(IPropertyDto propertyDto, PropertyData epiProperty)
        {
            return propertyDto.PropertyType == PropertyType.Decimal 
                && epiProperty.Type == PropertyDataType.String
                && ValidPropertyValueTypeTypes.Contains(epiProperty.PropertyValueType);
        }

        public object Convert(IPropertyDto propertyDto, PropertyData epiProperty)
        {
                // Parsed with the invariant culture, so a value such as "12.5" always uses a dot
                // as the decimal separator, whatever the server locale.
                return System.Convert.ToDecimal(propertyDto.Value, CultureInfo.InvariantCulture);
        }
    }
}
