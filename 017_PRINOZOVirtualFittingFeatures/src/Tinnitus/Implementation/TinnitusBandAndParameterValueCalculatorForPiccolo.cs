using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation
{
    /// <summary>
    /// Calculates adjustment positions based on parameter values and vice versa for the tinnitus therapy.
    /// This calculator is for hardware that uses a float type for the tinnitus therapy.
    /// </summary>
    public class TinnitusBandAndParameterValueCalculatorForPiccolo : TinnitusBandAndParameterValueCalculatorBase<double>
    {
        /// <inheritdoc />
        public TinnitusBandAndParameterValueCalculatorForPiccolo(int[] absoluteMaximumParameterValues, ITinnitusReserveOutputProvider reserveOutputAdjustmentProvider, IParameterValueProvider<IList<double>> bandParameterValueProvider, IReadOnlyList<IAdjustment<int>> bandAdjustments)
            : base(absoluteMaximumParameterValues, reserveOutputAdjustmentProvider, bandParameterValueProvider, bandAdjustments)
        {
        }

        /// <summary>
        /// Returns bandParameterValue as double value array.
        /// </summary>
        /// <returns>Array of double values.</returns>
        protected override IList<double> GetParameterValueAsDouble()
        {
            // Returns a copy, so the callers' in-place edits do not touch the provider's list
            // until it is written back.
            return BandParameterValueProvider.ParameterValue.ToList(BandParameterValueProvider.ParameterValue.Count);
        }

        /// <summary>
        /// Writes a calculated parameter value to the underlined bandParameterValueProvider.
        /// </summary>
        /// <param name="values">The values which should be written.</param>
        protected override void WriteParameterValuesFromDouble(IList<double> values)
        {
            // The caller's list itself becomes the parameter value, without a copy.
            BandParameterValueProvider.ParameterValue = values;
        }

        /// <summary>
        /// Increases value by the given integer.
        /// </summary>
        /// <param name="value">Value to increase.</param>
        /// <param name="change">Integer used to increase value.</param>
        /// <returns>Increased value.</returns>
        protected override double AddIntegerToValue(double value, int change)
        {
            return value + change;
        }

        /// <summary>
        /// Calculates target band position.
        /// </summary>
        /// <param name="maxValidBandParameterValue">Gain allowed for given band.</param>
        /// <param name="bandParameterValue">Gain of band.</param>
        /// <returns>Band position with given gain.
        /// If gain is out of range of adjustment position map input values, it will cap position on minimum or maximum band input value.</returns>
        protected override int CalculateTargetBandPosition(int maxValidBandParameterValue, double bandParameterValue)
        {
            // Decimal values allow a fractional gap, and the cast below truncates toward zero. For
            // example, with a maximum of 80, a value of 74.5 and a range of 0..10, the gap is 5.5
            // and the position is (int)4.5 = 4.
            double range = maxValidBandParameterValue - bandParameterValue;
            double limitedPosition = range.LimitByBound(BandAdjustmentRangeMin, BandAdjustmentRangeMax);
            return (int)(BandAdjustmentRangeMax - limitedPosition);
        }
    }
}
