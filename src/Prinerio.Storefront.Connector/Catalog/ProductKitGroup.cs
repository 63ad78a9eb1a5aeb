namespace Prinerio.Storefront.Connector.Catalog
{
    using System.Collections.Generic;

    public class ProductKitGroup
    {
        public ICollection<long> RecordIds { get; set; }

        public string GroupName { get; set; }
    }
}
