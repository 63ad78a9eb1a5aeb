/*
 * Compares objects by a projected value: with a selector x => x.Id, two items with Id 5 are equal
 * and share a hash code. The optional comparer is applied to the projected values and defaults to
 * EqualityComparer<TValue>.Default.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Extensions
{
    public class ValueEqualityComparer<T, TValue> : IEqualityComparer<T>
    {
        private readonly Func<T, TValue> _valueSelector;
        private readonly IEqualityComparer<TValue> _comparer;

        public ValueEqualityComparer(Func<T, TValue> valueSelector, IEqualityComparer<TValue> comparer = null)
        {
            if (valueSelector == null)
            {
                throw new ArgumentNullException(nameof(valueSelector));
            }

            this._valueSelector = valueSelector;
            this._comparer = comparer ?? EqualityComparer<TValue>.Default;
        }

        public bool Equals(T x, T y)
        {
            return _comparer.Equals(_valueSelector(x), _valueSelector(y));
        }

        public int GetHashCode(T obj)
        {
            return _comparer.GetHashCode(_valueSelector(obj));
        }
    }
}
