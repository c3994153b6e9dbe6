using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// This class is used to manage a read-write fitting setting.  It has a right value,
    /// a left value, and a binaural value.  Client code can get and set the left value and
    /// the right value, but the binaural value is calculated.
    /// </summary>
    /// <typeparam name="T">The data type of the property.</typeparam>
    public class BinauralValueCalculator<T> : IBinauralValueCalculator<T>
    {
        /// <summary>
        /// Recomputes the binaural value from both side values after every side write.
        /// </summary>
        private readonly Func<IReadOnlyPair<T>, T> _calculateBinauralValue;
        private IPair<T> _sideValues;
        private T _binauralValue;
        /// <summary>
        /// Serializes side writes so that the binaural value and the change events always match the
        /// pair they were computed from.
        /// </summary>
        private object _sideLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="BinauralValueCalculator{T}"/> class.
        /// </summary>
        /// <param name="calculateBinauralValue">A function to use to calculate the binaural value.</param>
        public BinauralValueCalculator(Func<IReadOnlyPair<T>, T> calculateBinauralValue)
        {
            // Both sides start at default(T), and _binauralValue stays default(T) until the first
            // side write, even if the function would produce something else for the defaults.
            _sideValues = new Pair<T>();
            _calculateBinauralValue = calculateBinauralValue.ThrowIfNull(nameof(calculateBinauralValue));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BinauralValueCalculator{T}"/> class.
        /// </summary>
        /// <param name="sides">The current left and right values, that will be shared with this object.</param>
        /// <param name="calculateBinauralValue">A function to use to calculate the binaural value.</param>
        public BinauralValueCalculator(IPair<T> sides, Func<IReadOnlyPair<T>, T> calculateBinauralValue)
        {
            // A supplied pair is shared rather than copied, so writes made directly to it skip the
            // recalculation and raise no events.
            _sideValues = sides ?? new Pair<T>();
            _calculateBinauralValue = calculateBinauralValue.ThrowIfNull(nameof(calculateBinauralValue));
        }

        /// <summary>
        /// Gets or sets the value for the side side parameter
        /// </summary>
        /// <param name="side">Units for which you want to get or set the value</param>
        /// <returns>The value for the specified side parameter</returns>
        public T this[FittingSide side]
        {
            get
            {
                switch (side)
                {
                    case FittingSide.Left:
                        return this.Left;
                    case FittingSide.Right:
                        return this.Right;
                    case FittingSide.Binaural:
                        return this.Binaural;
                    case FittingSide.None:
                        // None yields default(T) rather than throwing, so callers can read a side
                        // that does not exist.
                        return default(T);
                    default:
                        throw new ArgumentException("Invalid Side");
                }
            }

            set
            {
                // A combined side such as Binaural writes both ears, each as a separate write that
                // raises its own events.
                if (side.IsSideIncluded(FittingSide.Left))
                {
                    Left = value;
                }

                if (side.IsSideIncluded(FittingSide.Right))
                {
                    Right = value;
                }
            }
        }

        public T this[Side side]
        {
            get
            {
                return _sideValues[side];
            }

            set
            {
                // Side.None and any other value are ignored by the setter, even though the getter
                // passes them to the pair.
                switch (side)
                {
                    case Side.Left:
                        Left = value;
                        break;
                    case Side.Right:
                        Right = value;
                        break;
                }

            }
        }

        public T Left
        {
            get
            {
                return _sideValues.Left;
            }

            set
            {
                SetSideValue(Side.Left, value);
            }
        }

        public T Right
        {
            get
            {
                return _sideValues.Right;
            }

            set
            {
                SetSideValue(Side.Right, value);
            }
        }

        public T Binaural
        {
            get
            {
                return _binauralValue;
            }
        }

        private void SetSideValue(Side side, T value)
        {
            lock (_sideLock)
            {
                // The old side value is captured before the write so the side change event can
                // report it.
                T initialSideValue = _sideValues[side];
                _sideValues[side] = value;

                T oldBinauralValue = _binauralValue;
                // The function receives the live pair, so it sees the new value for this side and
                // the current value for the other.
                _binauralValue = _calculateBinauralValue(_sideValues);

                // Raise the AnyValueChanged event for binaural change
                if (!object.Equals(oldBinauralValue, _binauralValue))
                {
                    // Handlers run inside the lock; a handler that writes a side on another thread
                    // while this one waits will deadlock, while a write from the same thread
                    // re-enters the lock.
                    AnyValueChanged?.Invoke(
                        this,
                        new FittingSideValueChangedEventArgs<T>(
                            oldBinauralValue,
                            _binauralValue,
                            FittingSide.Binaural));

                    BinauralValueChanged?.Invoke(
                        this,
                        new ValueChangedEventArgs<T>(
                            oldBinauralValue,
                            _binauralValue));
                }

                // Raise the AnyValueChanged event
                if (!object.Equals(initialSideValue, value))
                {
                    AnyValueChanged?.Invoke(
                        this,
                    new FittingSideValueChangedEventArgs<T>(
                        initialSideValue,
                        value,
                        side.ToFittingSide()));

                    SideValueChanged?.Invoke(
                        this,
                        new SingleSideValueChangedEventArgs<T>(
                            initialSideValue,
                            value,
                            side));
                }


            }
        }

        public FittingSide SupportedSide
        {
            get
            {
                return _sideValues.SupportedSide;
            }
        }
        
        #region Events
        public event EventHandler<ValueChangedEventArgs<T>> BinauralValueChanged;
        public event EventHandler<SingleSideValueChangedEventArgs<T>> SideValueChanged;
        public event EventHandler<FittingSideValueChangedEventArgs<T>> AnyValueChanged;
        #endregion

        #region IEnumerable<T> implementation
        /// <summary>
        /// These members pass straight to the underlying pair and raise no change events.
        /// </summary>
        public IPair<TOutput> Convert<TOutput>(Converter<T, TOutput> converter)
        {
            return _sideValues.Convert<TOutput>(converter);
        }

        public IPair<TOutput> Convert<TOutput>(SideConverter<T, TOutput> converter)
        {
            return _sideValues.Convert(converter);
        }

        public bool Both(SideConverter<T, bool> predicate)
        {
            return _sideValues.Both(predicate);
        }

        public bool Either(SideConverter<T, bool> predicate)
        {
            return _sideValues.Either(predicate);
        }

        public IEnumerable<T> Enumerate()
        {
            return _sideValues.Enumerate();
        }

        public void ForEachSide(SideAction<T> action)
        {
            _sideValues.ForEachSide(action);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _sideValues.GetEnumerator();
        }

        public FittingSide GetTrueSide(SideConverter<T, bool> predicate)
        {
            return _sideValues.GetTrueSide(predicate);
        }

        public FittingSide GetTrueSide(Converter<T, bool> predicate)
        {
            return _sideValues.GetTrueSide(predicate);
        }

        /// <summary>
        /// Left is set before Right, so the binaural value is recalculated once after each write,
        /// and the first recalculation sees the new Left with the old Right.
        /// </summary>
        public void SetValues(T left, T right)
        {
            Left = left;
            Right = right;
        }

        public IReadOnlyPair<T> ViewFrom(FittingSide side)
        {
            return _sideValues.ViewFrom(side);
        }

        public IReadOnlyPair<T> ViewFrom(Side side)
        {
            return _sideValues.ViewFrom(side);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
