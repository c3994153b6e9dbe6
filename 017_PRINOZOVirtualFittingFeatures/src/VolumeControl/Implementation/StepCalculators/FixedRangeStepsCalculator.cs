/*
 * Counts how many volume control steps remain downward within a fixed electronic range of 20 dB.
 * The count uses the current gain, its highest enabled position, the dynamic reserve gain and the
 * current step size from the base class.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.StepCalculators
{
    public class FixedRangeStepsCalculator : StepSizeAdjustmentSupportedStepsCalculator
    {
        public FixedRangeStepsCalculator(
            IAdjustment<int> gain,
            IAdjustment<int> stepSize,
            IAdjustment<int> dynamicReserveGain)
            : base(gain, stepSize, dynamicReserveGain)
        {
        }

        /// <inheritdoc />
        public override int NumberOfUsableStepsDownward
        {
            get
            {
                var gain = GainAdjustment.Position;
                var maximumGain = GainAdjustment.PositionMap.FindMaxEnabledPosition();
                var reserveGain = DynamicReserveGainAdjustment?.Position ?? 0;

                var currentGain = maximumGain - gain;
                var fullRangeOfElectronicPowerInDb = 20;

                // Example: highest enabled gain 30, gain 26, reserve 4 and step 2 give (20 - (4 +
                // 4)) / 2 = 6. A missing reserve adjustment counts as 0.
                var numberOfUsableSteps = (fullRangeOfElectronicPowerInDb - (currentGain + reserveGain)) / CurrentStepSize;

                return numberOfUsableSteps;
            }
        }
    }
}
