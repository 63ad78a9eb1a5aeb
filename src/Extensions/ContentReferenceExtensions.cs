/*
 * Unlike ContentReference.IsNullOrEmpty, IsEmpty throws ArgumentNullException on null and returns
 * true only for a non-null empty reference.
 */
using System;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Extensions
{
    public static class ContentReferenceExtensions
    {
        public static bool IsEmpty(this ContentReference contentReference)
        {
            if (contentReference == null)
            {
                throw new ArgumentNullException(nameof(contentReference));
            }
            return ContentReference.IsNullOrEmpty(contentReference);
        }
    }
}
