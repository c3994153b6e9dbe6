/*
 * Small collection helpers: joining two collections into a new array, and adding an item only when
 * a predicate accepts it, with the null-skipping variant built on the predicate one.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.Common.Extensions.System {
    public static class CollectionExtensions {
        public static T[] Concat<T>(this ICollection<T> a, ICollection<T> b) {
            b.ThrowIfNull(nameof(b));
            var arr = new T[a.Count + b.Count];
            a.CopyTo(arr, 0);
            // b starts right after a's items, so counts 2 and 3 fill indexes 0-1 and then 2-4.
            b.CopyTo(arr, a.Count);
            return arr;
        }

        public static void AddIfNotNull<T>(this ICollection<T> collection, T item) where T : class {
            collection.AddIfConditionMet(item, x => x != null);
        }

        public static void AddIfConditionMet<T>(this ICollection<T> collection, T item, Func<T, bool> predicate) {
            predicate.ThrowIfNull(nameof(predicate));
            collection.ThrowIfNull(nameof(collection));
            var addItem = predicate(item);
            if(addItem) {
                collection.Add(item);
            }
        }
    }
}
