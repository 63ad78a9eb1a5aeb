using Prinerio.Storefront.Connector.Staging;
using Newtonsoft.Json;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategorySetDto : ICategorySetDto, IStageable
    {
        public CategorySetDto(CategoryDto[] categories)
        {
            Categories = categories;
        }

        public System.Collections.Generic.IReadOnlyCollection<ICategoryDto> Categories { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
