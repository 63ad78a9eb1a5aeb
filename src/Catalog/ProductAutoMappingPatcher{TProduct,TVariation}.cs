/*
 * Fills each transformed product's properties from the DTO's default product properties, using the
 * mapping and converters of the shared auto-mapping base.
 */
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductAutoMappingPatcher<TProduct, TVariation> : AutoMappingBasePatcher<ProductDto, ProductToSave<TProduct, TVariation>>
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        public ProductAutoMappingPatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters)
            : base(propertyValueConverters)
        {
        }

        protected override void PatchItem(TransformedItem<ProductDto, ProductToSave<TProduct, TVariation>> item)
        {
            // Only the product is mapped; variations in the target are not touched here.
            Map(item.Source.DefaultProductProperties, item.Target.Product);
        }
    }
}
