using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// A reference container for a binaural value which is in the form of a calculation from left and right side values.
    /// </summary>
    /// <remarks>
    /// This class caches all the side values and the calculated binaural value. This means the binaural value does not need to be recalcualted every time it is requested.
    /// This class should be used in scenarios where the calculation being peformed is expensive in some way and was being calculated frequently across the code base.
    /// This class may also be used to create and subscribe to changes via an event in the binural value without the need to poll its value.
    /// </remarks>
    /// <typeparam name="T">The type of the values</typeparam>
    public class BinauralValueCalcualtor<T> : IBinauralValueCalculator<T>, IReadOnlyBinauralValueCalculator<T>
    {
        readonly Func<IReadOnlyPair<T>, T> _calculateBinauralValue;
        IPair<T> _sideValues;
        T _binauralValue;

        /// <summary>
        /// Create an instance of <see cref="BinauralValueCalcualtor{T}"/> will all the side values start in their initial "unset" state.
        /// </summary>
        /// <param name="calculateBinauralValue">A method applied whenver the binaural value is required to calculate its value.</param>
        public BinauralValueCalcualtor(Func<IReadOnlyPair<T>, T> calculateBinauralValue)
        {
            // Side values start unset, so the binaural value stays default(T) until a side
            // changes; the calculation is not run here.
            _sideValues = new Pair<T>();
            _calculateBinauralValue = calculateBinauralValue.ThrowIfNull(nameof(calculateBinauralValue));
        }

        /// <summary>
        /// Create an instance of <see cref="BinauralValueCalcualtor{T}"/> with the initial side values pre-set.
        /// </summary>
        /// <param name="sides"></param>
        /// <param name="calculateBinauralValue">A method applied whenver the binaural value is required to calculate its value.</param>
        public BinauralValueCalcualtor(IPair<T> sides, Func<IReadOnlyPair<T>, T> calculateBinauralValue)
        {
            // A null pair falls back to an unset pair. The given pair is held by reference, so
            // writing to it elsewhere changes the sides without recalculating or raising events.
            _sideValues = sides ?? new Pair<T>();
            _calculateBinauralValue = calculateBinauralValue.ThrowIfNull(nameof(calculateBinauralValue));
        }

        /// <summary>
        /// The value for the left side.
        /// </summary>
        /// <remarks>
        /// Setting this value, when changed, will also trigger a re-claculation of the binaural value.
        /// </remarks>
        public T LeftValue
        {
            get => _sideValues.Left;
            set
            {
                // Setting an equal value does nothing: no recalculation and no events.
                if (!EqualityComparer<T>.Default.Equals(_sideValues.Left, value))
                {
                    _sideValues.Left = value;
                    // The side is stored before recalculating so the calculation sees the new
                    // value. This can raise BinauralValueChanged and AnyValueChanged before the
                    // AnyValueChanged below, so one side change may raise AnyValueChanged twice.
                    BinauralValue = _calculateBinauralValue(_sideValues);
                    AnyValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The value for the right side.
        /// </summary>
        /// <remarks>
        /// Setting this value, when changed, will also trigger a re-claculation of the binaural value.
        /// </remarks>
        public T RightValue
        {
            get => _sideValues.Right;
            set
            {
                // Setting an equal value does nothing: no recalculation and no events.
                if (!EqualityComparer<T>.Default.Equals(_sideValues.Right, value))
                {
                    _sideValues.Right = value;
                    // The side is stored first so the calculation sees it. AnyValueChanged may
                    // fire twice for one change, once from BinauralValue and once below.
                    BinauralValue = _calculateBinauralValue(_sideValues);
                    AnyValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The calculated binaural value.
        /// </summary>
        public T BinauralValue
        {
            get => _binauralValue;
            private set
            {
                // An unchanged result raises no events, so subscribers only hear of real binaural
                // changes.
                if (!EqualityComparer<T>.Default.Equals(_binauralValue, value))
                {
                    _binauralValue = value;
                    BinauralValueChanged?.Invoke(this, value);
                    AnyValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the binaural value has changed
        /// </summary>
        /// <remarks>
        /// The event type here<see cref="EventHandler{T}"/> differs from <see cref="IReadOnlyBinauralValueCalculator{T}"/>.
        /// </remarks>
        public event EventHandler<T>? BinauralValueChanged;

        /// <summary>
        /// Raised when either the left value, right value or binaural value changes.
        /// </summary>
        public event EventHandler? AnyValueChanged;
    }
}
