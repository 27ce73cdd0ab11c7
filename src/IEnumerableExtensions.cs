/*
 * Extension methods over sequences: running an action per item, checking that all items share a
 * value, membership and set equality tests, lazy element conversion, copying to a Collection<T>
 * and joining strings with a separator. Most enumerate the source once and stop early when the
 * answer is known. SetEqual counts both sequences first and may enumerate the second again. Convert
 * does no work until its result is enumerated, and each enumeration starts a fresh pass over the
 * source, which it disposes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZalmeFen.Controls.Components
{
    public static class IEnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }

        /// <summary>
        /// Returns true only when the sequence is non-empty and every selected value equals the
        /// first one under the default comparer. Selecting Length from "ab","cd" gives true; from
        /// "ab","c" it gives false; from an empty sequence it gives false.
        /// </summary>
        public static bool AreAllSame<T, TValue>(this IEnumerable<T> items, Func<T, TValue> selector)
        {
            TValue value = default(TValue);
            // Turns true once the first value is captured, so it also records that at least one
            // item was seen.
            bool isFirst = false;

            foreach (T item in items)
            {
                TValue itemValue = selector(item);
                if (isFirst)
                {
                    if (!EqualityComparer<TValue>.Default.Equals(itemValue, value))
                        return false;
                }
                else
                {
                    value = itemValue;
                    isFirst = true;
                }
            }

            return isFirst;
        }

        public static void ForEach(this IEnumerable items, Action<object> action)
        {
            foreach (object item in items)
                action(item);
        }

        public static IEnumerable<TResult> Convert<TSource, TResult>(this IEnumerable<TSource> items, Func<TSource, TResult> converter)
        {
            return new ConvertIterator<TSource, TResult>(items, converter);
        }

        public static Collection<T> ToCollection<T>(this IEnumerable<T> items)
        {
            Collection<T> collection = new Collection<T>();
            foreach (var item in items)
                collection.Add(item);

            return collection;
        }

        public static bool Contains(this IEnumerable<string> items, string value, bool ignoreCase)
        {
            // Ordinal comparison matches by character code, optionally ignoring case, with no
            // culture-specific rules.
            StringComparison comparisonType = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (string item in items)
            {
                if (string.Compare(item, value, comparisonType) == 0)
                    return true;
            }

            return false;
        }

        public static bool Contains<T>(this IEnumerable<T> items, T value)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;

            foreach (T item in items)
                if (comparer.Equals(item, value))
                    return true;

            return false;
        }

        public static bool SetEqual<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second)
        {
            return SetEqual<TSource>(first, second, EqualityComparer<TSource>.Default);
        }

        /// <summary>
        /// Returns false when either sequence is null or their counts differ; otherwise every item
        /// of first must match an item of second under the comparer, and each item of second
        /// matches only once.
        /// </summary>
        public static bool SetEqual<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second, IEqualityComparer<TSource> comparer)
        {
            if (first == null || second == null)
                return false;

            // Count() walks each sequence unless it is a collection, so both sources must allow
            // being enumerated again afterwards.
            bool[] matched = new bool[second.Count()];
            if (first.Count() != matched.Length)
                return false;

            // One enumerator over second is shared by all items of first. Each search continues
            // after the previous match, skips the items already matched and wraps around at most
            // once through a new enumerator, and a full wrap without a match returns false.
            IEnumerator<TSource> secondEnumerator = second.GetEnumerator();
            int position = -1;
            foreach (TSource firstItem in first)
            {
                bool wrapped = false;
                while (true)
                {
                    if (secondEnumerator.MoveNext())
                    {
                        position++;
                        if (!matched[position] && comparer.Equals(firstItem, secondEnumerator.Current))
                        {
                            matched[position] = true;
                            break;
                        }
                    }
                    else
                    {
                        if (wrapped)
                        {
                            secondEnumerator.Dispose();
                            return false;
                        }
                        
                        secondEnumerator.Dispose();
                        secondEnumerator = second.GetEnumerator();
                        position = -1;
                        wrapped = true;
                    }
                }
            }

            secondEnumerator.Dispose();
            return true;
        }

        /// <summary>
        /// Lazy converter that acts as both sequence and enumerator. GetEnumerator hands out a new
        /// instance, so every foreach gets its own position in the source and calls converter again
        /// for each element.
        /// </summary>
        private class ConvertIterator<TSource, TResult> : IEnumerable<TResult>, IEnumerator<TResult>
        {
            public ConvertIterator(IEnumerable<TSource> source, Func<TSource, TResult> converter)
            {
                this.source = source;
                this.converter = converter;
            }

            private IEnumerable<TSource> source;
            private IEnumerator<TSource> enumerator;
            private Func<TSource, TResult> converter;
            public TResult Current { get; private set; }
            object IEnumerator.Current { get { return Current; } }
        
            public bool MoveNext()
            {
                // The source enumerator is created on the first MoveNext, so nothing is read until
                // enumeration starts.
                if (enumerator == null)
                    enumerator = source.GetEnumerator();

                if (enumerator.MoveNext())
                {
                    Current = converter(enumerator.Current);
                    return true;
                }
                else
                    return false;
            }

            public void Dispose()
            {
                if (enumerator != null)
                    enumerator.Dispose();
            }

            public void Reset()
            {
                enumerator.Reset();
            }

            public IEnumerator GetEnumerator()
            {
                return new ConvertIterator<TSource, TResult>(source, converter);
            }

            IEnumerator<TResult> IEnumerable<TResult>.GetEnumerator()
            {
                return new ConvertIterator<TSource, TResult>(source, converter);
            }
        }

        /// <summary>
        /// Joins items with combinePart between neighbours but not after the last: "a","b","c" with
        /// ", " gives "a, b, c", and an empty sequence gives an empty string. The items are copied
        /// to a list first so the last index is known.
        /// </summary>
        public static string Combine(this IEnumerable<string> items,  string combinePart)
        {
            string combinedString = string.Empty;

            List<string> list = items.ToList();
            for (int i = 0; i < list.Count - 1; ++i)
            {
                combinedString += list[i];
                combinedString += combinePart;
            }

            if (list.Count > 0)
                combinedString += list[list.Count - 1];

            return combinedString;
        }
    }
}
