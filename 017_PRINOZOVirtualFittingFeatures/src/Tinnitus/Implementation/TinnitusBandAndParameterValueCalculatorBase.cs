using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation
{
    /// <summary>
    /// This class calculates tinnitus bands and parameter values for a particular piece of hardware.
    /// </summary>
    /// <typeparam name="T">The type of the tinnitus bands adjustments.</typeparam>
    public abstract class TinnitusBandAndParameterValueCalculatorBase<T> : ITinnitusBandAndParameterValueCalculator
    {
        /// <summary>
        /// The reserve output position is read fresh on every use rather than cached, so band
        /// limits always follow the current overall slider.
        /// </summary>
        private readonly ITinnitusReserveOutputProvider _reserveOutputAdjustmentProvider;
        /// <summary>
        /// One entry per band; entries beyond the band count are accepted but never used. Replaced
        /// whole in CalculateTinnitusBandPositionsOnAbsoluteMaxChanged, so the caller's array is
        /// not kept after that.
        /// </summary>
        private int[] _absoluteMaximumParameterValues;
        /// <summary>
        /// Re-entrancy guard: while this class moves sliders itself, the resulting PositionChanged
        /// and EnabledChanged events must not write the parameter values a second time.
        /// </summary>
        private bool _shouldBlockBandAdjustmentChanges;
        private readonly IReadOnlyList<IAdjustment<int>> _bandAdjustments;

        /// <summary>
        /// Initializes a new instance of the <see cref="TinnitusBandAndParameterValueCalculatorBase&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="absoluteMaximumParameterValues">Identify the maximum parameters of the tinnitus therapy band.</param>
        /// <param name="reserveOutputAdjustmentProvider">Provides the adjustment for reserveOutput of overall tinnitus therapy.</param>
        /// <param name="bandParameterValueProvider">Provides the tinnitus therapy band shaping.</param>
        /// <param name="bandAdjustments">Provides the tinnitus therapy bands.</param>
        /// <exception cref="ArgumentException">Throws if the length of <paramref name="absoluteMaximumParameterValues"/> is less than the count of <paramref name="bandAdjustments"/>.</exception>
        public TinnitusBandAndParameterValueCalculatorBase(int[] absoluteMaximumParameterValues, ITinnitusReserveOutputProvider reserveOutputAdjustmentProvider, IParameterValueProvider<IList<T>> bandParameterValueProvider, IReadOnlyList<IAdjustment<int>> bandAdjustments)
        {
            _reserveOutputAdjustmentProvider = reserveOutputAdjustmentProvider.ThrowIfNull(nameof(reserveOutputAdjustmentProvider));
            BandParameterValueProvider = bandParameterValueProvider.ThrowIfNull(nameof(bandParameterValueProvider));
            _bandAdjustments = bandAdjustments.ThrowIfNull(nameof(bandAdjustments));
            _absoluteMaximumParameterValues = absoluteMaximumParameterValues;

            // absoluteMaximumParameterValues is not null-checked, so a null array throws
            // NullReferenceException here rather than ArgumentException.
            if (absoluteMaximumParameterValues.Length < _bandAdjustments.Count)
            {
                throw new ArgumentException("The number of adjustments in bandAdjustments must be less than or equal to the size of the absoluteMaximumParameterValues collection.");
            }

            // Only the first band's position map sets the range, so all bands are assumed to share
            // the same map; an empty bandAdjustments list throws here.
            BandAdjustmentRangeMax = _bandAdjustments[0].PositionMap.OrderedPositions.Max();
            BandAdjustmentRangeMin = _bandAdjustments[0].PositionMap.OrderedPositions.Min();

            foreach (IAdjustment<int> band in _bandAdjustments)
            {
                // The index is looked up when the event fires instead of being captured from the
                // loop; a band that appears twice in the list always resolves to its first index.
                band.PositionChanged += (sender, e) => CalculateTinnitusBandParametersOnBandPositionsChange(_bandAdjustments.ToList().IndexOf(band), e);
                band.EnabledChanged += (sender, e) => CalculateTinnitusBandParametersOnBandEnabledChange(_bandAdjustments.ToList().IndexOf(band), e);
            }
        }

        /// <summary>
        /// Gets the band parameter value provider so that the parameter values stored in the component state can be accessed.
        /// This value provider is used to get and set the tinnitus therapy bands in dB SPL and can change depending on the hardware.
        /// We do this because different hardware has different data types for the tinnitus band parameters.
        /// </summary>
        protected IParameterValueProvider<IList<T>> BandParameterValueProvider { get; }

        /// <summary>
        /// Gets the bandAdjustmentRange maximum.
        /// </summary>
        protected int BandAdjustmentRangeMax { get; }

        /// <summary>
        /// Gets the bandAdjustmentRange minimum.
        /// </summary>
        protected int BandAdjustmentRangeMin { get; }

        /// <summary>
        /// Returns bandParameterValue as double value array.
        /// </summary>
        /// <returns>Array of double values.</returns>
        protected abstract IList<double> GetParameterValueAsDouble();

        /// <summary>
        /// Calculates target band position.
        /// </summary>
        /// <param name="maxValidBandParameterValue">Gain allowed for given band.</param>
        /// <param name="bandParameterValue">Gain of band.</param>
        /// <returns>Band position with given gain.
        /// If gain is out of range of adjustment position map input values, it will cap position on minimum or maximum band input value.</returns>
        protected abstract int CalculateTargetBandPosition(int maxValidBandParameterValue, T bandParameterValue);

        /// <summary>
        /// Increases value by the given integer.
        /// </summary>
        /// <param name="value">Value to increase.</param>
        /// <param name="change">Integer used to increase value.</param>
        /// <returns>Increased value.</returns>
        protected abstract T AddIntegerToValue(T value, int change);

        /// <summary>
        /// Writes a calculated parameter value to tinnitusBandParameterValueProvider.
        /// </summary>
        /// <param name="values">The parameter values that should be written.</param>
        protected abstract void WriteParameterValuesFromDouble(IList<double> values);

        /// <summary>
        /// Changes tinnitus band enabled state which will update the parameter value.
        /// </summary>
        /// <param name="i">Selected band index.</param>
        /// <param name="e">Event arguments.</param>
        private void CalculateTinnitusBandParametersOnBandEnabledChange(int i, EventArgs e)
        {
            // Ignored while a bulk recalculation is running, because those paths set positions
            // themselves.
            if (_shouldBlockBandAdjustmentChanges)
            {
                return;
            }

            _shouldBlockBandAdjustmentChanges = true;
            // A disabled band is treated as having no reserve output, so its target position is
            // computed against the full absolute maximum.
            int reserveOutput = !_bandAdjustments[i].Enabled ? 0 : _reserveOutputAdjustmentProvider.ReserveOutput?.Position ?? 0;
            int maxParameterValue = CalculateMaxBandParameterValue(i, reserveOutput);
            T parameterValue = BandParameterValueProvider.ParameterValue[i];

            // Only the slider moves here; the stored value is kept. TrySetPosition may refuse the
            // position, and the guard stops the PositionChanged handler from adding the difference
            // back into the value.
            _bandAdjustments[i].TrySetPosition(CalculateTargetBandPosition(maxParameterValue, parameterValue));

            _shouldBlockBandAdjustmentChanges = false;
        }

        /// <summary>
        /// Calculates band parameters associated with the given position when sliders are changed.
        /// </summary>
        /// <param name="bandIndex">Selected band index.</param>
        /// <param name="bandPositionChangeArgs">Desired arguments.</param>
        public void CalculateTinnitusBandParametersOnBandPositionsChange(int bandIndex, PositionChangedEventArgs<int> bandPositionChangeArgs)
        {
            // Positions restored from disk already match the stored values;
            // CalculateTinnitusBandPositionsOnDeserializationComplete realigns them afterwards.
            if (bandPositionChangeArgs.IsDeserializing || _shouldBlockBandAdjustmentChanges)
            {
                return;
            }

            // The slider and the value move one to one: moving from 3 to 5 adds 2 to the stored
            // band value.
            int diffrenceOldNewPosition = bandPositionChangeArgs.NewPosition - bandPositionChangeArgs.OldPosition;
            T parameterValue = AddIntegerToValue(BandParameterValueProvider.ParameterValue[bandIndex], diffrenceOldNewPosition);
            WriteNewValueToBandParameter(bandIndex, parameterValue);
        }

        /// <summary>
        /// Calculates band positions associated with the given parameter values when absolute maximum values are changed.
        /// </summary>
        /// <param name="absoluteMaxValues">The count of the collection must match the number of bands.</param>
        public void CalculateTinnitusBandPositionsOnAbsoluteMaxChanged(IReadOnlyList<int> absoluteMaxValues)
        {
            // Unlike the constructor, this needs an exact length match with the current maxima,
            // not just at least one per band.
            if (_absoluteMaximumParameterValues.Length != absoluteMaxValues.Count)
            {
                throw new ArgumentException($"The {nameof(absoluteMaxValues)} collection must have {_absoluteMaximumParameterValues.Length} elements.");
            }

            _shouldBlockBandAdjustmentChanges = true;
            // The old maxima are kept so each band value can shift by the same amount as its
            // maximum.
            int[] oldAbsoluteMaximumParameterValues = _absoluteMaximumParameterValues;
            _absoluteMaximumParameterValues = absoluteMaxValues.ToArray();
            IList<double> bandParameterValue = GetParameterValueAsDouble();

            for (int i = 0; i < _bandAdjustments.Count; i++)
            {
                int maximumParameterValueDifference = _absoluteMaximumParameterValues[i] - oldAbsoluteMaximumParameterValues[i];
                // Shifting the value with its maximum keeps maximum minus value, and so the slider
                // position, unchanged; for example, a maximum going from 80 to 85 moves a value of
                // 70 to 75. Sliders are therefore not touched.
                bandParameterValue[i] = bandParameterValue[i] + maximumParameterValueDifference;
            }

            WriteParameterValuesFromDouble(bandParameterValue);

            _shouldBlockBandAdjustmentChanges = false;
        }

        /// <summary>
        /// Updates band values once the component state has been loaded from disk.
        /// </summary>
        public void CalculateTinnitusBandPositionsOnDeserializationComplete()
        {
            // Positions set below must not feed back into the values that were just loaded and
            // range-corrected.
            _shouldBlockBandAdjustmentChanges = true;

            int reserveOutput = _reserveOutputAdjustmentProvider.ReserveOutput?.Position ?? 0;

            IList<int> maxBandParameterValues = _absoluteMaximumParameterValues
                .Take(_bandAdjustments.Count)
                .Select(x => x - reserveOutput)
                .ToList();

            // This bound is max - (RangeMax - RangeMin), the same as used on a reserve output
            // change. Values are clamped to it before positions are derived.
            IList<int> minBandParameterValues = maxBandParameterValues
                .Take(_bandAdjustments.Count)
                .Select(x => x - (BandAdjustmentRangeMax - BandAdjustmentRangeMin))
                .ToList();

            PerformRangeCorrectionOnBandParameterIfNecessary(minBandParameterValues, maxBandParameterValues);

            for (int i = 0; i < _bandAdjustments.Count; i++)
            {
                T parameterValue = BandParameterValueProvider.ParameterValue[i];
                // Disabled bands are also given a position, so switching them on later shows a
                // position that matches their value.
                _bandAdjustments[i].SetPositionEvenIfDisabled(CalculateTargetBandPosition(maxBandParameterValues[i], parameterValue));
            }

            _shouldBlockBandAdjustmentChanges = false;
        }

        /// <summary>
        /// Calculates band sliders associated with the given position when ReserveOutputOverall slider is changed.
        /// </summary>
        /// <param name="positionChangedEventArgs">Used for obtaining a difference between old and new position.</param>
        public void CalculateTinnitusBandPositionsOnReserveOutputChange(PositionChangedEventArgs<int> positionChangedEventArgs)
        {
            // Reserve output changes during loading are skipped; the deserialization-complete pass
            // recomputes everything with the loaded reserve output.
            if (positionChangedEventArgs.IsDeserializing)
            {
                return;
            }

            int positionDifference = positionChangedEventArgs.NewPosition - positionChangedEventArgs.OldPosition;

            _shouldBlockBandAdjustmentChanges = true;

            IList<double> bandParameterValue = GetParameterValueAsDouble();
            for (int i = 0; i < _bandAdjustments.Count; i++)
            {
                // Reads the provider's current position, which is presumably already the new one,
                // so the limits are those after the change.
                int maxBandParameterValue = CalculateMaxBandParameterValue(i, _reserveOutputAdjustmentProvider.ReserveOutput?.Position ?? 0);
                int minBandAdjustmentRange = maxBandParameterValue - (BandAdjustmentRangeMax - BandAdjustmentRangeMin);

                // A disabled slider cannot move, so the whole change goes into its value, clamped
                // to the band's slider span below the new maximum.
                if (!_bandAdjustments[i].Enabled)
                {
                    double bandOutputParameterValue = bandParameterValue[i] - positionDifference;
                    bandParameterValue[i] = (bandOutputParameterValue).LimitByBound(minBandAdjustmentRange, maxBandParameterValue);
                }
                else
                {
                    // An enabled band tries to absorb the change in its slider position. Whatever
                    // exceeds the slider range spills into the value instead. For example, with a
                    // range of 0..10, a position of 8 and a difference of +4, the slider stops at
                    // 10 and the value drops by 2.
                    int adjustmentPosition = _bandAdjustments[i].Position + positionDifference;
                    if (adjustmentPosition > BandAdjustmentRangeMax)
                    {
                        bandParameterValue[i] -= adjustmentPosition - BandAdjustmentRangeMax;
                        _bandAdjustments[i].TrySetPosition(BandAdjustmentRangeMax);
                    }
                    else if (adjustmentPosition < BandAdjustmentRangeMin)
                    {
                        bandParameterValue[i] += BandAdjustmentRangeMin - adjustmentPosition;
                        _bandAdjustments[i].TrySetPosition(BandAdjustmentRangeMin);
                    }
                    else
                    {
                        _bandAdjustments[i].TrySetPosition(adjustmentPosition);
                    }
                }
            }

            // All values are written at once, after every slider has been set.
            WriteParameterValuesFromDouble(bandParameterValue);

            _shouldBlockBandAdjustmentChanges = false;
        }

        /// <summary>
        /// Calculates maximum parameter value of selected band.
        /// </summary>
        /// <param name="index">Selected band index.</param>
        /// <param name="reserveOutput">Reserve output overall position.</param>
        /// <returns>Calculated maximum value.</returns>
        private int CalculateMaxBandParameterValue(int index, int reserveOutput)
        {
            return _absoluteMaximumParameterValues[index] - reserveOutput;
        }

        /// <summary>
        /// Exchanges parameter value at the given position.
        /// </summary>
        /// <param name="index">Identifies the position in the bandParameterValueProvider that this method replaces.</param>
        /// <param name="newValue">The replacement parameter value.</param>
        private void WriteNewValueToBandParameter(int index, T newValue)
        {
            // A new list is assigned instead of changing the provider's list in place, so the
            // provider's setter runs and registers the change.
            IList<T> updatedParameterValue = BandParameterValueProvider.ParameterValue.ToList();
            updatedParameterValue[index] = newValue;

            BandParameterValueProvider.ParameterValue = updatedParameterValue;
        }

        /// <summary>
        /// Performs range correction on a band parameter if necessary.
        /// </summary>
        /// <param name="minimumBandParameterValues">The smallest allowable band parameter.</param>
        /// <param name="maximumBandParameterValues">The largest allowable band parameter.</param>
        private void PerformRangeCorrectionOnBandParameterIfNecessary(IList<int> minimumBandParameterValues, IList<int> maximumBandParameterValues)
        {
            // The values are read as doubles so that both hardware families can be clamped the
            // same way, then written back through the hardware-specific conversion.
            IList<double> bandParameterValues = GetParameterValueAsDouble();
            for (int i = 0; i < _bandAdjustments.Count; i++)
            {
                bandParameterValues[i] = bandParameterValues[i].LimitByBound(minimumBandParameterValues[i], maximumBandParameterValues[i]);
            }

            WriteParameterValuesFromDouble(bandParameterValues);
        }
    }
}
