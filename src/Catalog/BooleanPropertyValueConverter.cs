/*
 * Converts an incoming property value to a bool for Episerver properties holding Boolean data,
 * when the source property is typed Boolean or Select. Callers check CanConvert before calling
 * Convert.
 */
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Core;
using System.Collections.Generic;
using System.Globalization;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class BooleanPropertyValueConverter : IPropertyValueConverter
    {
        private static readonly HashSet<PropertyType> ValidPropertyTypes = new HashSet<PropertyType>
        {
            PropertyType.Boolean,
            PropertyType.Select
        };

        public bool CanConvert(IPropertyDto propertyDto, PropertyData epiProperty)
        {
            return ValidPropertyTypes.Contains(propertyDto.PropertyType) 
                && epiProperty.Type == PropertyDataType.Boolean;
        }

        public object Convert(IPropertyDto propertyDto, PropertyData epiProperty)
        {
            // Parsing uses the invariant culture, so text such as "True" or "false" reads the same
            // on any server locale.
            return System.Convert.ToBoolean(propertyDto.Value, CultureInfo.InvariantCulture);
        }
    }
}
