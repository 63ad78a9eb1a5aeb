/*
 * Patches each product by copying the DTO's default product properties onto the product content
 * through the base class's Map, which uses the injected property value converters. Only the
 * product is mapped here, and the variations held in the same ProductToSave are left untouched.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class ProductAutoMappingPatcher<TProductDto, TProduct, TVariation>
        : AutoMappingBasePatcher<TProductDto, ProductToSave<TProduct, TVariation>>
        where TProductDto : IProductDto
        where TProduct : ProductContent
        where TVariation : VariationContent
    {
        public ProductAutoMappingPatcher(IEnumerable<IPropertyValueConverter> propertyValueConverters)
            : base(propertyValueConverters)
        {
        }

        protected override void PatchItem(TransformedItem<TProductDto, ProductToSave<TProduct, TVariation>> item)
        {
            // The target product is changed in place, so the same item object continues down the
            // pipeline.
            Map(item.Source.DefaultProductProperties, item.Target.Product);
        }
    }
}
