/*
 * Walks a content tree below a given parent and returns every descendant of type T as one flat,
 * lazily produced sequence. The sort order decides whether each node comes before or after its own
 * descendants.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    using System;
    using System.Collections.Generic;
    using EPiServer;
    using EPiServer.Core;

    using Prinerio.Storefront.Connector.Catalog;

    public class BaseContentLoader<T> where T : IContent
    {
        private readonly IContentLoader _contentLoader;

        public BaseContentLoader(IContentLoader contentLoader)
        {
            if (contentLoader == null)
            {
                throw new ArgumentNullException("contentLoader");
            }

            _contentLoader = contentLoader;
        }

        /// <summary>
        /// Recursive iterator: nothing is loaded until enumeration, and each level calls the loader
        /// again. For P with child A whose child is B, ChildrenLast yields A then B and
        /// ChildrenFirst yields B then A; any other order yields no content at all.
        /// </summary>
        protected IEnumerable<T> GetChildren(ContentReference parentLink, ILanguageSelector languageSelector, SortOrder sortOrder)
        {
            var children = _contentLoader.GetChildren<T>(parentLink, languageSelector.Language);

            foreach (var child in children)
            {
                if (sortOrder == SortOrder.ChildrenLast)
                {
                    yield return child;
                }

                var grandChildren = GetChildren(child.ContentLink, languageSelector, sortOrder);

                foreach (var grandChild in grandChildren)
                {
                    yield return grandChild;
                }

                if (sortOrder == SortOrder.ChildrenFirst)
                {
                    yield return child;
                }
            }
        }
    }
}
