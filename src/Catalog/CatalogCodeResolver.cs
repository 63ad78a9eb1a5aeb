/*
 * Maps record ids to catalog codes and back unchanged, so ids and codes are identical.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    public class CatalogCodeResolver : ICatalogCodeResolver
    {
        public string ResolveCode(string id)
        {
            return id;
        }

        public string ResolveRecordId(string code)
        {
            return code;
        }
    }
}
