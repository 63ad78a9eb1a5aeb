/*
 * Holds a catalog node of type T together with two strings, a parent category and a record id, all
 * set once in the constructor and exposed through read-only properties with no further logic.
 */
using EPiServer.Commerce.Catalog.ContentTypes;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class CategoryToSave<T> where T : NodeContent
    {
        private readonly T _node;
        private readonly string _recordId;
        private readonly string _parentCategory;

        public CategoryToSave(T node, string parentCategory, string recordId)
        {
            _node = node;
            _parentCategory = parentCategory;
            _recordId = recordId;
        }

        public T Node => _node;

        public string ParentCategory => _parentCategory;

        public string RecordId => _recordId;
    }
}
