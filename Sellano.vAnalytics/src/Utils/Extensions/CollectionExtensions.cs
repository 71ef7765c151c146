namespace Sellano.vAnalytics.Utils.Extensions {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides additional capabilities for interacting with various types of collections
    /// </summary>
    public static class CollectionExtensions {
        /// <summary>
        /// Gets the next item in a list or returns the default value for T if no next item is found
        /// </summary>
        /// <typeparam name="T">Item type for the list</typeparam>
        /// <param name="list">List to check for the next item</param>
        /// <param name="item">Item to check in the list for the next item</param>
        /// <returns>Next item in the list or default(T) if there is no next item</returns>
        public static T Next<T>(this IList<T> list, T item) {
            // IndexOf finds the first equal item; a missing item gives -1 + 1 = 0, so the first
            // element is returned.
            int index = list.IndexOf(item) + 1;

            // The last item, or any item in an empty list, has no successor.
            if (index >= list.Count) {
                return default(T);
            }

            return list[index];
        }

        /// <summary>
        /// Gets the previous item in a list or returns the default value for T if no previous item is found
        /// </summary>
        /// <typeparam name="T">Item type for the list</typeparam>
        /// <param name="list">List to check for the previous item</param>
        /// <param name="item">Item to check in the list for the previous item</param>
        /// <returns>Previous item in the list or default(T) if there is no previous item</returns>
        public static T Previous<T>(this IList<T> list, T item) {
            // A missing item gives -1 - 1 = -2 and the first item gives -1; both return
            // default(T).
            int index = list.IndexOf(item) - 1;

            if (index < 0) {
                return default(T);
            }

            return list[index];
        }

        /// <summary>
        /// Batches an enumerable by the given size
        /// </summary>
        /// <typeparam name="TSource">Type of the enumerable</typeparam>
        /// <param name="source">Enumerable to be batched</param>
        /// <param name="size">Size of each batch</param>
        /// <returns>Enumerable of enumerable items</returns>
        public static IEnumerable<IEnumerable<TSource>> Batch<TSource>(this IEnumerable<TSource> source, int size) {
            // Size must be at least 1: zero fails on the first write and a negative size fails
            // when the array is created.
            TSource[] bucket = null;
            var count = 0;

            foreach (var item in source) {
                if (bucket == null) {
                    // A new array per batch keeps earlier yielded batches from being overwritten.
                    bucket = new TSource[size];
                }

                bucket[count++] = item;
                if (count != size) {
                    continue;
                }

                // Full batches are yielded as the array itself, e.g. 5 items with size 2 give
                // [a,b], [c,d], then [e].
                yield return bucket;
                bucket = null;
                count = 0;
            }

            // Only the leftover partial batch is trimmed with Take; an empty source yields
            // nothing.
            if (bucket != null && count > 0) {
                yield return bucket.Take(count);
            }
        }
    }
}
