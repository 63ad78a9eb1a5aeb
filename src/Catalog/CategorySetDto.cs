/*
 * Carries a staged set of categories plus the staging document it came from, which JsonIgnore
 * keeps out of serialized data.
 */
using System.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Newtonsoft.Json;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategorySetDto : ICategorySetDto, ICategoryTreeDto, IStageable
    {
        public CategorySetDto(CategoryDto[] categories)
        {
            Categories = categories;
        }

        public System.Collections.Generic.IReadOnlyCollection<ICategoryDto> Categories { get; set; }

        /// <summary>
        /// The tree view builds a new list on each access, holding only categories that implement
        /// ICategoryNodeDto, and is null when Categories is null.
        /// </summary>
        System.Collections.Generic.IReadOnlyCollection<ICategoryNodeDto> ICategoryTreeDto.Categories => Categories?.OfType<ICategoryNodeDto>().ToList();

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
