/*
 * Keeps items in insertion order in a list, while a hash set rejects repeats, so enumeration
 * yields each distinct item once, in the order it was first added. The list and set must change
 * together, which is why Clear empties both.
 */
using System.Collections;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    /// <summary>
    /// A first-in first-out queue that holds each item at most once.
    /// </summary>
    internal class UniqueQueue<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly HashSet<T> _set = new HashSet<T>();

        public void EnqueueIfAbsent(T item)
        {
            // HashSet.Add returns false when the item is already present, so a repeat changes
            // neither the set nor the order. Equality is the set's default comparer.
            if (_set.Add(item))
            {
                _items.Add(item);
            }
        }

        public void Clear()
        {
            _items.Clear();
            _set.Clear();
        }

        /// <summary>
        /// Enumerates the list itself, so adding an item during enumeration makes the list
        /// enumerator throw.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
