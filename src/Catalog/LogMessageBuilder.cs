/*
 * Formats log lines for saved or deleted catalog content. The two content overloads report the
 * base type of the runtime object, or the type itself when it has no base, and print the content
 * Name under the label code. The generic overload reports T and the content reference instead.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using System;

namespace Prinerio.Storefront.Connector.Catalog
{
    public class LogMessageBuilder : ILogMessageBuilder
    {
        public string Save(CatalogContentBase content)
        {
            if (content == null)
                throw new ArgumentNullException("content");

            return $"Content of type {GetTypeName(content)} with code {content.Name} saved";
        }

        public string Delete(CatalogContentBase content)
        {
            if (content == null)
                throw new ArgumentNullException("content");

            return $"Content of type {GetTypeName(content)} with code {content.Name} deleted";
        }

        public string Delete<T>(ContentReference contentReference) where T : CatalogContentBase
        {
            if (contentReference == null)
                throw new ArgumentNullException("contentReference");

            return $"Content of type {typeof(T).FullName} with Content Reference {contentReference} deleted";
        }

        private string GetTypeName(Type type)
        {
            // For a class deriving directly from NodeContent, this reports NodeContent rather than
            // the derived class name.
            var baseType = type.BaseType;
            return baseType != null ? baseType.FullName : type.FullName;
        }

        private string GetTypeName(CatalogContentBase content)
        {
            var type = content.GetType();
            return GetTypeName(type);
        }
    }
}
