using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Splits a sequence into consecutive lists of chunkSize items, with a shorter last list;
        /// for example, 7 items with size 3 give 3, 3 and 1. The source is read once, lazily. Being
        /// an iterator, a null source throws only when enumeration starts. A size of 1 gives
        /// one-item chunks, and a size of 0 or less throws when the first chunk is built.
        /// </summary>
        public static IEnumerable<IReadOnlyCollection<T>> ToChunks<T>(this IEnumerable<T> source, int chunkSize)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            using (var enumerator = source.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // Each chunk is filled completely before it is yielded, so a caller can keep
                    // chunks while moving on. The size is reduced by one because Current already
                    // holds the first item.
                    yield return ChunkElements(enumerator, chunkSize - 1);
                }
            }
        }

        private static IReadOnlyCollection<T> ChunkElements<T>(IEnumerator<T> source, int batchSize)
        {
            // The capacity is batchSize, one less than the final count, so the list may grow once.
            var batch = new List<T>(batchSize) { source.Current }; 

            for (var i = 0; (i < batchSize) && source.MoveNext(); i++)
            {
                batch.Add(source.Current);
            }

            return batch;
        }

        /// <summary>
        /// Extension that help create a default HashSet that contains only distinct values
        /// In this case we don't have to make our custom comparison to the "equals" and "GetHashCode" methods
        /// because the ValueEqualityComparer takes care of the logic based on the selected value
        /// </summary>
        public static IEnumerable<T> Distinct<T, TValue>(this IEnumerable<T> source, Func<T, TValue> valueSelector)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (valueSelector == null)
            {
                throw new ArgumentNullException(nameof(valueSelector));
            }

            // Items whose selected values are equal count as duplicates; the first one seen is
            // kept.
            return source.Distinct(new ValueEqualityComparer<T, TValue>(valueSelector));
        }

        /// <summary>
        /// Extension that help create a default HashSet that contains only distinct values
        /// In this case we don't have to make our custom comparison to the "equals" and "GetHashCode" methods
        /// because the ValueEqualityComparer takes care of the logic based on the selected value
        /// </summary>
        public static IEnumerable<T> Distinct<T, TValue>(this IEnumerable<T> source, Func<T, TValue> valueSelector,
            IEqualityComparer<TValue> comparer)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (valueSelector == null)
            {
                throw new ArgumentNullException(nameof(valueSelector));
            }

            if (comparer == null)
            {
                throw new ArgumentNullException(nameof(comparer));
            }

            return source.Distinct(new ValueEqualityComparer<T, TValue>(valueSelector, comparer));
        }

        /// <summary>
        /// Extension that help create a HashSet of type T
        /// </summary>
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return new HashSet<T>(source);
        }

        /// <summary>
        /// Extension that help create a HashSet of type T and assures that <paramref name="comparer"/> is used
        /// </summary>
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source, IEqualityComparer<T> comparer)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (comparer == null)
            {
                throw new ArgumentNullException(nameof(comparer));
            }

            return new HashSet<T>(source, comparer);
        }

        /// <summary>
        /// Extension that help create a HashSet of type T and assures that <paramref name="selector"/> is used to select a value of type <paramref name="TResult"/>
        /// </summary>
        public static HashSet<TResult> ToHashSet<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            // Items whose selected values are equal collapse into one entry.
            return new HashSet<TResult>(source.Select(selector));
        }

        /// <summary>
        /// Extension that help create a HashSet of type T and assures that <paramref name="selector"/> is used to select a value of type <paramref name="TResult"/>
        /// and adds the <paramref name="comparer"/> used on <paramref name="TResult"/>
        /// </summary>
        public static HashSet<TResult> ToHashSet<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector, IEqualityComparer<TResult> comparer)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            if (comparer == null)
            {
                throw new ArgumentNullException(nameof(comparer));
            }

            return new HashSet<TResult>(source.Select(selector), comparer);
        }

        /// <summary>
        /// Lets callers loop over a possibly null sequence without a null check.
        /// </summary>
        public static IEnumerable<T> OrEmpty<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }
    }
}
