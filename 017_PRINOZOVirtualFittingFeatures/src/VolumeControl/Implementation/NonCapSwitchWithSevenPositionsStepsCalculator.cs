/*
 * Seven-position variant that also takes an explicit step size, a digital-rotary flag and a
 * reserve gain delegate. The step size is picked in priority order: the step size adjustment when
 * present, else the smallest step when the flag is set, else the range rule. Because the
 * seven-position base computes AllowedNumberOfSteps from CurrentStepSize, the chosen size also
 * sets the per-direction cap of the range divided by the step, halved.
 */
using System;

using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class NonCapSwitchWithSevenPositionsStepsCalculator : CapSwitchWithSevenPositionsStepsCalculator
    {
        private readonly IAdjustment<int> _stepSizeAdjustment;
        private readonly Func<bool> AllowsReserveGainAdjustment;
        private readonly IAdjustment<bool> _functionsLikeDigitalRotaryAdjustment;

        public NonCapSwitchWithSevenPositionsStepsCalculator(
            IAdjustment<int> gain,
            IAdjustment<int> digitalVolumeControlRange,
            IAdjustment<int> stepSize,
            IAdjustment<bool> functionsLikeDigitalRotary,
            Func<bool> allowsReserveGainAdjustment)
            : base(gain, digitalVolumeControlRange)
        {
            _functionsLikeDigitalRotaryAdjustment = functionsLikeDigitalRotary;
            _stepSizeAdjustment = stepSize;
            AllowsReserveGainAdjustment = allowsReserveGainAdjustment;
        }

        public override int CurrentStepSize
        {
            get
            {
                if (_stepSizeAdjustment != null)
                {
                    return _stepSizeAdjustment.Position;
                }
                else if (_functionsLikeDigitalRotaryAdjustment?.Position ?? false)
                {
                    return SmallestStepSize;
                }
                else
                {
                    return GetDesiredStepSizeFromRange();
                }
            }
        }

        public override int NumberOfUsableStepsUpward
        {
            get
            {
                // With reserve gain adjustment disallowed, steps run to the highest enabled gain
                // position, uncapped and without dynamic reserve.
                if (!AllowsReserveGainAdjustment())
                {
                    int currentGain = GainAdjustment.Position;
                    int maximumGain = GainAdjustment.PositionMap.FindMaxEnabledPosition();

                    return (maximumGain - currentGain) / CurrentStepSize;
                }
                else
                {
                    return GetUsableStepsForCapSwitchRange(false);
                }
            }
        }

        public override int NumberOfUsableStepsDownward
        {
            get
            {
                int currentGain = GainAdjustment.Position;
                int currentMinimumGain = GainAdjustment.PositionMap.FindMinEnabledPosition();
                if (!AllowsReserveGainAdjustment())
                {
                    return (currentGain - currentMinimumGain) / CurrentStepSize;
                }
                else
                {
                    // Example for the capped path: range 16 with an explicit step of 2 gives an
                    // allowance of 16/2 = 8, so at most 4 steps down.
                    return GetUsableStepsForCapSwitchRange(true);
                }
            }
        }

        /// <summary>
        /// The seven-position base's version is private, so this class keeps its own; the literal 4
        /// equals DefaultNumberOfSteps, so a range of 16 or more selects step 4 and anything less
        /// selects step 2.
        /// </summary>
        private int GetDesiredStepSizeFromRange()
        {
            int digitalVolumeControlRange = _digitalVolumeControlRangeAdjustment.Position;
            if ((LargestStepSize * 4) <= digitalVolumeControlRange)
            {
                return LargestStepSize;
            }
            else
            {
                return SmallestStepSize;
            }
        }
    }
}
