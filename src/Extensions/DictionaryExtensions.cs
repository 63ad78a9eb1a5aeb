/*
 * Helpers for reading from and filling dictionaries with a fallback. GetValueOrDefault and
 * GetValueOr never change the dictionary, while GetOrAdd stores the factory result and AddOrInsert
 * appends to a list kept per key.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Extensions
{
    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            return dictionary.TryGetValue(key, out var value) ? value : default(TValue);
        }

        public static TValue GetValueOr<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> valueFactory)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (valueFactory == null)
            {
                throw new ArgumentNullException(nameof(valueFactory));
            }

            // The factory runs only on a miss and its result is not stored, so the next call with
            // the same key runs it again.
            return dictionary.TryGetValue(key, out var value) ? value : valueFactory(key);
        }

        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> valueFactory)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (valueFactory == null)
            {
                throw new ArgumentNullException(nameof(valueFactory));
            }

            if (!dictionary.TryGetValue(key, out var value))
            {
                // The factory runs once per missing key; later calls return the stored value.
                value = valueFactory.Invoke(key);
                dictionary.Add(key, value);
                return value;
            }

            return value;
        }

        public static void AddOrInsert<TKey, TValue>(this IDictionary<TKey, List<TValue>> dictionary, TKey key, TValue value)
        {
            // A null dictionary throws ArgumentNullException from GetValueOrDefault. A key stored
            // with a null list counts as missing, and Add then throws ArgumentException because
            // the key already exists.
            var currentValue = dictionary.GetValueOrDefault(key);
            if (currentValue != null)
            {
                currentValue.Add(value);
            }
            else
            {
                dictionary.Add(key, new List<TValue> { value });
            }
        }
    }
}
