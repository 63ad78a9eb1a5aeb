/*
 * Staged category record carrying an id, a parent id, a name and properties; the staging document
 * it was read from is held beside it but kept out of JSON.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;

    using Prinerio.Storefront.Connector.Common.Catalog;
    using Prinerio.Storefront.Connector.Common.Staging;

    using Newtonsoft.Json;

    public class CategoryDto : ICategoryDto, ICategoryNodeDto, IStageable
    {
        public string RecordId { get; set; }

        public string ParentCategory { get; set; }

        public string Name { get; set; }

        public ICollection<PropertyDto> Properties { get; set; }

        /// <summary>
        /// Exposes the same Properties collection through the node interface, typed as
        /// IPropertyDto.
        /// </summary>
        IEnumerable<IPropertyDto> ICategoryNodeDto.Properties => Properties;

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
