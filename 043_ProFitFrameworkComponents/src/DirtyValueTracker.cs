using System;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Provides the drity tracking for all types.
    /// </summary>
    /// <typeparam name="T">The data type to perform dirty tracking</typeparam>
    public class DirtyValueTracker<T> : IDirtyValueTracker
    {
        /// <summary>
        /// The baseline is captured at construction, so the tracker starts out clean.
        /// </summary>
        private T _initialValue;
        private Func<T> _getCurrentValue;

        /// <summary>
        /// getCurrentValue is called immediately; a null delegate throws here rather than on the
        /// first Dirty check.
        /// </summary>
        public DirtyValueTracker(Func<T> getCurrentValue)
        {
            _initialValue = getCurrentValue();
            _getCurrentValue = getCurrentValue;
        }

        /// <summary>
        /// Get wheather the data is dirty or not
        /// </summary>
        /// <remarks>
        /// Allows for dirty tracking to work even if the constructor was inititalized with
        /// a null.
        /// </remarks>
        public bool Dirty
        {
            get
            {
                var currentValue = _getCurrentValue();

                // With a null baseline, the tracker is dirty exactly when the current value is not
                // null.
                if (_initialValue == null)
                {
                    return currentValue != null;
                }

                // A null current value with a non-null baseline goes to AreEqual, where CompareTo
                // handles it for IComparable types and Equals(null) for others.
                return !AreEqual(_initialValue, currentValue);
            }
        }

        /// <summary>
        /// Marks the current value as the new clean state, typically after a save.
        /// </summary>
        public void UpdateWithCurrentValue()
        {
            _initialValue = _getCurrentValue();
        }

        private bool AreEqual(T value1, T value2)
        {
            // IComparable is tried first so that values such as numbers compare by ordering;
            // CompareTo throws if value2 has an incompatible type.
            if (value1 is IComparable comparableValue1)
            {
                return comparableValue1.CompareTo(value2) == 0;
            }

            return value1.Equals(value2);
        }
    }
}
