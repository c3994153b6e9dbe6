/*
 * Base for the gain step calculators: subclasses supply only CurrentStepSize, and the step counts
 * divide the distance between the current gain and the enabled limits of the gain position map by
 * it, with integer division dropping any partial step.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public abstract class CommonStepsCalculator : IGainStepsCalculator
    {
        protected readonly IAdjustment<int> GainAdjustment;
        protected readonly IAdjustment<int> DynamicReserveGainAdjustment;

        protected CommonStepsCalculator(IAdjustment<int> gainAdjustment, IAdjustment<int> dynamicReserveGain)
        {
            GainAdjustment = gainAdjustment;
            DynamicReserveGainAdjustment = dynamicReserveGain;
        }

        public int SmallestStepSize => 2;
        public int LargestStepSize => 4;

        public abstract int CurrentStepSize { get; }

        public virtual int NumberOfUsableStepsUpward
        {
            get
            {
                int currentGain = GainAdjustment.Position;
                int maximumGain = GainAdjustment.PositionMap.FindMaxEnabledPosition();
                // Subclasses that pass null for the dynamic reserve gain adjustment get no extra
                // headroom here.
                int currentDynamicReserveGain = DynamicReserveGainAdjustment?.Position ?? 0;

                // Example: gain 6, highest enabled position 10, dynamic reserve 4 and step 2 give
                // (10-6+4)/2 = 4 steps up.
                return (maximumGain - currentGain + currentDynamicReserveGain) / CurrentStepSize;
            }
        }

        public virtual int NumberOfUsableStepsDownward
        {
            get
            {
                int currentGain = GainAdjustment.Position;
                int minimumGain = GainAdjustment.PositionMap.FindMinEnabledPosition();

                return (currentGain - minimumGain) / CurrentStepSize;
            }
        }
    }
}
