using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Provides the drity tracking for a collection of values.
    /// </summary>
    /// <typeparam name="T">The Data Type in the collection for which dirty tracking is to be done.</typeparam>
    public class DirtyCollectionTracker<T> : IDirtyValueTracker
    {
        private IEnumerable<T> _initialValue;
        private Func<IEnumerable<T>> _getCurrentValue;

        /// <summary>
        /// The initial enumerable is kept by reference; if the delegate returns the same live
        /// collection, later edits change the baseline as well and are not detected.
        /// </summary>
        public DirtyCollectionTracker(Func<IEnumerable<T>> getCurrentValue)
        {
            _initialValue = getCurrentValue();
            _getCurrentValue = getCurrentValue;
        }

        /// <summary>
        /// Gets whether the value or reference has changed on a collection object.
        /// </summary>
        public bool Dirty
        {
            get
            {
                var currentValue = _getCurrentValue();

                if (_initialValue == null)
                {
                    // A null baseline counts as dirty only once the current collection is not
                    // null.
                    return currentValue != null;
                }

                // A null current collection with a non-null baseline counts as dirty.
                if (currentValue == null)
                {
                    return true;
                }

                return !AreEqual(_initialValue, currentValue);
            }
        }

        public void UpdateWithCurrentValue()
        {
            _initialValue = _getCurrentValue();
        }

        private bool AreEqual(IEnumerable<T> initialValues, IEnumerable<T> currentValues)
        {
            // Both sequences are materialized so that Count and indexing are available; a lazy
            // sequence is enumerated here on every Dirty check.
            var initialItems = initialValues.AsReadOnlyList();
            var currentItems = currentValues.AsReadOnlyList();

            // Different lengths are dirty without comparing any items.
            if (initialItems.Count != currentItems.Count)
            {
                return false;
            }

            // Items are compared pairwise in order, so the same items in a different order count
            // as dirty.
            for (int i = 0; i < initialItems.Count; i++)
            {
                if (!AreValuesEqual(initialItems[i], currentItems[i]))
                {
                    return false;
                }
            }

            return true;
        }

        private bool AreValuesEqual(T initialItem, T currentItem)
        {
            // A null item in the baseline skips this check; the default comparer handles it.
            if (initialItem is IComparable comparableValue)
            {
                return comparableValue.CompareTo(currentItem) == 0;
            }

            return EqualityComparer<T>.Default.Equals(initialItem, currentItem);
        }

    }
}
