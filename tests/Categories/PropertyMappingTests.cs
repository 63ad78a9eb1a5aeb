/*
 * Checks that the auto-mapping patcher writes each staged category property onto the SiteCategory
 * property with the same key, using the first listed converter that handles both the property type
 * and the target property's type. Expected conversions: a Select "true" to bool, a Date string to
 * DateTime, EmulatedNumber "1.5" to decimal and "7" to int, a Decimal double 12.25 to decimal, and
 * a ShortString 42 to the text "42". A Text property and a key with no matching property are left
 * unset, and no error is expected.
 */
using System;
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Categories
{
    public class PropertyMappingTests
    {
        /// <summary>
        /// Target content type. Its property names match the KeyName values of the staged
        /// properties.
        /// </summary>
        public class SiteCategory : NodeContent
        {
            public virtual bool Featured { get; set; }
            public virtual DateTime? Launch { get; set; }
            public virtual decimal? Weight { get; set; }
            public virtual decimal? Price { get; set; }
            public virtual int Rank { get; set; }
            public virtual string Brand { get; set; }
            public virtual string Note { get; set; }
        }

        /// <summary>
        /// Builds one staged property. The value is kept as an object, so both strings and numbers
        /// reach the converters.
        /// </summary>
        private static PropertyDto Property(string key, PropertyType type, object value) =>
            new PropertyDto { KeyName = key, PropertyType = type, Value = value };

        [Fact]
        public void EachPropertyIsConvertedByTheConverterForItsTypeAndTargetAndSkippedWithoutOne()
        {
            // The converters in the order the bootstrapper registers them.
            var patcher = new CategoryNodeAutoMappingPatcher<CategoryDto, SiteCategory>(new IPropertyValueConverter[]
            {
                new BooleanPropertyValueConverter(), new DateTimePropertyValueConverter(), new DecimalPropertyValueConverter(),
                new IntegerPropertyValueConverter(), new TextPropertyValueConverter(), new LongPropertyValueConverter(),
            });
            // One category with one property for each converter case, plus two that no converter
            // should handle.
            var category = new CategoryDto
            {
                RecordId = "A",
                Properties = new[]
                {
                    Property("Featured", PropertyType.Select, "true"),
                    Property("Launch", PropertyType.Date, "2024-05-01"),
                    Property("Weight", PropertyType.EmulatedNumber, "1.5"),
                    Property("Price", PropertyType.Decimal, 12.25),
                    Property("Rank", PropertyType.EmulatedNumber, "7"),
                    Property("Brand", PropertyType.ShortString, 42),
                    Property("Note", PropertyType.Text, "not a text converter's type"),
                    Property("Missing", PropertyType.String, "no such property"),
                },
            };
            var node = new SiteCategory();

            // The context gives language, store, group and module. The profiling item's heartbeat
            // does nothing. ToList enumerates the result so any deferred patching has run before
            // the asserts.
            patcher.Patch(new ImportContext("en", "store1", "shop", "Catalog"),
                new[] { TransformedItem.Create(category, new CategoryToSave<SiteCategory>(node, string.Empty, "A")) },
                new ProfilingItem(_ => { }, "Patching")).ToList();

            Assert.True(node.Featured);
            Assert.Equal(new DateTime(2024, 5, 1), node.Launch);
            Assert.Equal(1.5m, node.Weight);
            Assert.Equal(12.25m, node.Price);
            Assert.Equal(7, node.Rank);
            // The integer 42 reaches a string property as "42" through a ShortString property.
            Assert.Equal("42", node.Brand);
            // Note stays null because none of the listed converters writes a Text property into
            // it.
            Assert.Null(node.Note);
        }
    }
}
