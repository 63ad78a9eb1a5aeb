/*
 * Exercises three property patchers on their own without a site run. A ProductDto deserialized
 * from JSON is paired with a ProductToSave holding a ShirtProduct and one Shirt, and each patcher
 * is applied in turn. The test then checks that Brand, Color, Size and Material were copied onto
 * the properties the nested types declare.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using Newtonsoft.Json;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Settings;
using Prinerio.Storefront.Connector.Tests.Support;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Products
{
    public class ProductPropertyTests
    {
        /// <summary>
        /// Brand is filled from the DefaultProductProperties entry whose KeyName matches it.
        /// </summary>
        public class ShirtProduct : ProductContent
        {
            public virtual string Brand { get; set; }
        }

        /// <summary>
        /// Shirt declares no Style property, so the staged Style value is not checked and has no
        /// property to land in.
        /// </summary>
        public class Shirt : VariationContent
        {
            public virtual string Color { get; set; }
            public virtual string Size { get; set; }
            public virtual string Material { get; set; }
        }

        [Fact]
        public void DimensionsAndMappedPropertiesGoToThePropertiesTheSiteTypesDeclare()
        {
            // Single throws unless the site is configured with exactly one module holding exactly
            // one channel.
            var channel = new CatalogSite().Get<IReadOnlyCollection<IModuleConfiguration>>().Single().Channels.Single();
            var source = JsonConvert.DeserializeObject<ProductDto>("{ 'RecordId': 'P1', 'DefaultProductProperties': [{ 'KeyName': 'Brand', 'Value': 'Acme', 'PropertyType': 'String' }], " +
                "'Variations': [{ 'DistinctProductVariantId': 'V1', 'Color': 'Red', 'Size': 'M', 'Style': 'Slim', " +
                "'DefaultProductVariationProperties': [{ 'KeyName': 'Material', 'Value': 'Cotton', 'PropertyType': 'String' }] }] }");
            // The variation's code uses the same id plus "_store1" form the import tests read
            // back. Both variation patchers get the resolver built from that channel.
            var target = new ProductToSave<ShirtProduct, Shirt>(new ShirtProduct(), new[] { new Shirt { Code = "V1_store1" } });
            var resolver = new VariationCodeResolver(channel);
            var converters = new IPropertyValueConverter[] { new TextPropertyValueConverter() };
            var patchers = new IPatcher<ProductDto, ProductToSave<ShirtProduct, Shirt>>[]
            {
                new VariationDimensionPatcher<ProductDto, ShirtProduct, Shirt>(resolver),
                new ProductAutoMappingPatcher<ProductDto, ShirtProduct, Shirt>(converters),
                new VariationAutoMappingPatcher<ProductDto, ShirtProduct, Shirt>(resolver, converters),
            };

            foreach (var patcher in patchers)
            {
                // ToList enumerates what Patch returns, so any deferred work runs before the
                // assertions. The profiling callback does nothing.
                patcher.Patch(new ImportContext("en", CatalogSite.StoreId, "shop", "Catalog"), new[] { TransformedItem.Create(source, target) }, new ProfilingItem(_ => { }, "Patching")).ToList();
            }

            var shirt = target.Variations.Single();
            Assert.Equal(("Acme", "Red", "M", "Cotton"), (target.Product.Brand, shirt.Color, shirt.Size, shirt.Material));
        }
    }
}
