using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation
{
    /// <summary>
    /// Calculates adjustment positions based on parameter values and vice versa for the tinnitus therapy.
    /// This calculator is for hardware that uses an integer type for the tinnitus therapy.
    /// </summary>
    public class TinnitusBandAndParameterValueCalculatorForSsi : TinnitusBandAndParameterValueCalculatorBase<int>
    {
        /// <inheritdoc />
        public TinnitusBandAndParameterValueCalculatorForSsi(int[] absoluteMaximumParameterValues, ITinnitusReserveOutputProvider reserveOutputAdjustmentProvider, IParameterValueProvider<IList<int>> bandParameterValueProvider, IReadOnlyList<IAdjustment<int>> bandAdjustments)
            : base(absoluteMaximumParameterValues, reserveOutputAdjustmentProvider, bandParameterValueProvider, bandAdjustments)
        {
        }

        /// <summary>
        /// Returns bandParameterValue as double value array.
        /// </summary>
        /// <returns>Array of double values.</returns>
        protected override IList<double> GetParameterValueAsDouble()
        {
            // Whole-number values widen to double without loss; they are converted back in
            // WriteParameterValuesFromDouble.
            return BandParameterValueProvider.ParameterValue.Select(x => Convert.ToDouble(x)).ToList();
        }

        /// <summary>
        /// Increases value by the given integer.
        /// </summary>
        /// <param name="value">Value to increase.</param>
        /// <param name="change">Integer used to increase value.</param>
        /// <returns>Increased value.</returns>
        protected override int AddIntegerToValue(int value, int change)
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
        protected override int CalculateTargetBandPosition(int maxValidBandParameterValue, int bandParameterValue)
        {
            // The position counts down from RangeMax by how far the value sits below its maximum.
            // For example, with a maximum of 80, a value of 75 and a range of 0..10, the gap is 5
            // and the position is 5. A value above the maximum clamps to RangeMax.
            double range = maxValidBandParameterValue - bandParameterValue;
            double limitedPosition = range.LimitByBound(BandAdjustmentRangeMin, BandAdjustmentRangeMax);
            return (int)(BandAdjustmentRangeMax - limitedPosition);
        }

        /// <summary>
        /// Writes a calculated parameter value to the underlined bandParameterValueProvider.
        /// </summary>
        /// <param name="values">The values which should be written.</param>
        protected override void WriteParameterValuesFromDouble(IList<double> values)
        {
            // Convert.ToInt32 rounds half to even (2.5 becomes 2, 3.5 becomes 4), whereas the cast
            // in CalculateTargetBandPosition truncates.
            BandParameterValueProvider.ParameterValue = values.Select(x => Convert.ToInt32(x)).ToList();
        }
    }
}
