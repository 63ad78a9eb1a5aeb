using System.Collections.Generic;

namespace Prinerio.Storefront.Connector {
    internal interface ISiteProvider {
        IEnumerable<string> GetAllSites();
        IList<string> GetAllHostnames();
    }
}
