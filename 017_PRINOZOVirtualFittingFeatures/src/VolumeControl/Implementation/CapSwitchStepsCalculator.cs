/*
 * Counts usable gain steps for a cap switch that moves by the largest step size (4) unless a
 * subclass overrides CurrentStepSize. Each direction takes the distance from the current gain to
 * the first or last ordered gain position, divides it by the step size and caps it at half of
 * AllowedNumberOfSteps, so with the default of 4 the switch reaches at most 2 steps each way.
 */
using System;
using System.Linq;

using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class CapSwitchStepsCalculator : CommonStepsCalculator
    {
        protected const int DefaultNumberOfSteps = 4;

        public CapSwitchStepsCalculator(IAdjustment<int> gain)
            : base(gain, null)
        {

        }

        public override int CurrentStepSize => LargestStepSize;

        public override int NumberOfUsableStepsUpward => GetUsableStepsForCapSwitchRange(false);

        public override int NumberOfUsableStepsDownward => GetUsableStepsForCapSwitchRange(true);

        protected int GetUsableStepsForCapSwitchRange(bool shouldGetNumberOfStepsDown)
        {
            int currentGain = GainAdjustment.Position;
            int usableSteps;

            if (shouldGetNumberOfStepsDown)
            {
                int minimumGain = GainAdjustment.PositionMap.OrderedPositions.First();
                usableSteps = (currentGain - minimumGain) / CurrentStepSize;
            }
            else
            {
                int maximumGain = GainAdjustment.PositionMap.OrderedPositions.Last();
                usableSteps = (maximumGain - currentGain) / CurrentStepSize;
            }

            // Example: gain 10, positions 0 to 20, step 4: down (10-0)/4 = 2 and up (20-10)/4 = 2,
            // both within the cap of 4/2 = 2.
            return Math.Min(AllowedNumberOfSteps / 2, usableSteps);
        }

        protected virtual int AllowedNumberOfSteps => DefaultNumberOfSteps;
    }
}
