/*
 * Treats two content references as equal when they point at the same content, ignoring the work
 * (version) id; two nulls are equal.
 */
using System.Collections.Generic;
using EPiServer.Core;

namespace Prinerio.Storefront.Connector.Extensions
{
    public class ContentReferenceEqualityComparer : IEqualityComparer<ContentReference>
    {
        public bool Equals(ContentReference x, ContentReference y)
        {
            if (x != null && y != null)
            {
                return x.CompareToIgnoreWorkID(y);
            }

            return x == y;
        }

        public int GetHashCode(ContentReference obj)
        {
            return obj.GetHashCode();
        }
    }
}
