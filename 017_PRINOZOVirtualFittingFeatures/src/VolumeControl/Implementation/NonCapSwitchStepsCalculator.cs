/*
 * Cap switch calculator whose step size comes from a step size adjustment, falling back to the
 * smallest step (2) when none is given. The reserve gain delegate, invoked on every read, chooses
 * the counting rule: when reserve gain adjustment is not allowed, steps span the enabled gain
 * positions with no cap; otherwise the inherited cap switch rule measures to the first or last
 * ordered position and caps at 2 steps per direction.
 */
using System;

using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class NonCapSwitchStepsCalculator : CapSwitchStepsCalculator
    {
        private readonly IAdjustment<int> stepSizeAdjustment;
        private readonly Func<bool> AllowsReserveGainAdjustment;

        public NonCapSwitchStepsCalculator(
            IAdjustment<int> gainAdjustment,
            IAdjustment<int> stepSizeAdjustment,
            Func<bool> allowsReserveGainAdjustment)
            : base(gainAdjustment)
        {
            this.stepSizeAdjustment = stepSizeAdjustment;
            AllowsReserveGainAdjustment = allowsReserveGainAdjustment;
        }

        public override int CurrentStepSize => stepSizeAdjustment?.Position ?? SmallestStepSize;

        public override int NumberOfUsableStepsUpward
        {
            get
            {
                // Unlike the common calculator, no dynamic reserve gain is added; e.g. gain 4,
                // highest enabled position 16 and step 4 give 3 steps.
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
                if (!AllowsReserveGainAdjustment())
                {
                    int currentGain = GainAdjustment.Position;
                    int currentMinimumGain = GainAdjustment.PositionMap.FindMinEnabledPosition();

                    return (currentGain - currentMinimumGain) / CurrentStepSize;
                }
                else
                {
                    return GetUsableStepsForCapSwitchRange(true);
                }
            }
        }
    }
}
