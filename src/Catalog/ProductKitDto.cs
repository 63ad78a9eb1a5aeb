/*
 * Staged product kit record holding a name, category, default properties, groups of member record
 * ids, relations, ProductKitToVariationMap and category ids.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;

    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Common.Staging;

    using Newtonsoft.Json;

    public class ProductKitDto : IProductKitDto, IStageable
    {
        public string RecordId { get; set; }

        public string ProductKitName { get; set; }

        public string CategoryId { get; set; }

        public ICollection<PropertyDto> DefaultProductKitProperties { get; set; }

        IEnumerable<IPropertyDto> IProductKitDto.DefaultProductKitProperties => DefaultProductKitProperties;

        public string Language { get; set; }

        public IReadOnlyCollection<ProductKitGroup> ProductKitGroups { get; set; }

        /// <summary>
        /// Returns the same ProductKitGroups instance through the covariant read-only interface, so
        /// no copy is made.
        /// </summary>
        IReadOnlyCollection<IProductKitGroup> IProductKitDto.ProductKitGroups => ProductKitGroups;

        public ICollection<RelationDto> Relations { get; set; }

        public IDictionary<string, IEnumerable<string>> ProductKitToVariationMap { get; set; }

        public string CatalogId { get; set; }

        public ICollection<string> Categories { get; set; }

        /// <summary>
        /// Kept out of JSON; ProductKitReader attaches the source staging document after
        /// deserializing.
        /// </summary>
        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
