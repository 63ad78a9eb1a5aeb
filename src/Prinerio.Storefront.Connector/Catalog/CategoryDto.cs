namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;

    public class CategoryDto : ICategoryDto
    {
        public long RecordId { get; set; }

        public long ParentCategory { get; set; }

        public string Name { get; set; }

        public ICollection<PropertyDto> Properties { get; set; }
    }
}
