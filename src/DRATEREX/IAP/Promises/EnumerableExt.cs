/*
 * LINQ-style helpers: an empty sequence, and running an action per item either lazily while
 * iterating or eagerly, optionally with a zero-based index.
 */
using System;
using System.Collections.Generic;

namespace DRATEREX.IAP.Promises
{
    public static class EnumerableExt
    {
        static public IEnumerable<T> Empty<T>()
        {
            return new T[]{};
        }

        /// <summary>
        /// Deferred: fn runs only as the result is enumerated, once for each enumeration, and every
        /// item is passed on unchanged.
        /// </summary>
        public static IEnumerable<T> LazyEach<T>(this IEnumerable<T> source, Action<T> fn)
        {
            foreach (var item in source)
            {
                fn(item);
                yield return item;
            }
        }

        public static void Each<T>(this IEnumerable<T> source, Action<T> fn)
        {
            foreach (var item in source)
            {
                fn(item);
            }
        }

        /// <summary>
        /// The index counts from 0 in enumeration order.
        /// </summary>
        public static void Each<T>(this IEnumerable<T> source, Action<T, int> fn)
        {
            int index = 0;
            foreach (var item in source)
            {
                fn(item, index);
                index++;
            }
        }
    }
}
