using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Batch safe method removing elements in a list when the result of the predicate function is true.
        /// </summary>
        public static void RemoveWhere<T>(this IList<T> list, Func<T, bool> predicate)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            // Walks backwards so that removing an item does not shift the indexes still to be
            // visited.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                var item = list[i];
                if (predicate(item))
                {
                    list.RemoveAt(i);
                }
            }
        }
    }
}
