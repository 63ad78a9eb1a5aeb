/*
 * Pairs a sequence of items with a total count supplied separately, so the count can describe a
 * whole result while the items are streamed lazily.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector
{
    public class ReadResult<T>
    {
        private readonly IEnumerable<T> _items;
        private readonly int _totalCount;

        public ReadResult(IEnumerable<T> items, int totalCount)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            _items = items;
            _totalCount = totalCount;
        }

        /// <summary>
        /// This constructor takes the count from the collection itself.
        /// </summary>
        public ReadResult(IReadOnlyCollection<T> items)
        {
            _items = items;
            _totalCount = items.Count;
        }

        public IEnumerable<T> Items
        {
            get { return _items; }
        }

        public int TotalCount
        {
            get { return _totalCount; }
        }
    }
}
