/*
 * Converts imported property values into strings for Episerver text properties. CanConvert accepts
 * a value only when the DTO property type is one of the string-like types in ValidPropertyTypes
 * and the target property's data type is String or LongString. Convert returns null for a null
 * value and otherwise returns its string form.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Core;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class TextPropertyValueConverter : IPropertyValueConverter
    {
        private static readonly HashSet<PropertyType> ValidPropertyTypes = new HashSet<PropertyType>
        {
            PropertyType.ShortString,
            PropertyType.String,
            PropertyType.StringDictionary,
            PropertyType.Guid,
        };

        private static readonly HashSet<PropertyDataType> ValidDataTypes = new HashSet<PropertyDataType>
        {
            PropertyDataType.String,
            PropertyDataType.LongString,
        };

        public bool CanConvert(IPropertyDto propertyDto, PropertyData epiProperty)
        {
            return ValidPropertyTypes.Contains(propertyDto.PropertyType)
                && ValidDataTypes.Contains(epiProperty.Type);
        }

        public object Convert(IPropertyDto propertyDto, PropertyData epiProperty)
        {
            object value = propertyDto.Value;
            if (value == null)
            {
                return null;
            }

            // Invariant culture keeps the output the same whatever the server culture, so 1.5
            // becomes "1.5" rather than "1,5".
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
