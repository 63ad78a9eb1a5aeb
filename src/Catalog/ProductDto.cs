/*
 * Staged product record with its variations, default properties, relations, listings and category
 * ids, plus the staging document it was read from.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;
    using System.Linq;

    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Common.Staging;

    using Newtonsoft.Json;

    public class ProductDto : IProductDto, IStageable, IHasListings
    {
        public string RecordId { get; set; }

        public string ProductName { get; set; }

        public ICollection<VariationDto> Variations { get; set; }

        /// <summary>
        /// Builds a new list on each access, so changes to the returned collection do not reach
        /// Variations. Returns null when Variations is null.
        /// </summary>
        ICollection<IVariationDto> IProductDto.Variations => Variations?.ToList<IVariationDto>();

        public string CategoryId { get; set; }

        public ICollection<PropertyDto> DefaultProductProperties { get; set; }

        IEnumerable<IPropertyDto> IProductDto.DefaultProductProperties => DefaultProductProperties;

        public string Language { get; set; }

        public ICollection<RelationDto> Relations { get; set; }

        /// <summary>
        /// Listings are kept as one serialized string, not as parsed objects.
        /// </summary>
        public string SerializedListings { get; set; }

        public string CatalogId { get; set; }

        public ICollection<string> Categories { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
