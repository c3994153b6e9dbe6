/*
 * Cap switch variant whose step size and step allowance come from a digital volume control range:
 * the range picks the large step (4) only when it covers four large steps, and the allowance is
 * the range divided by that step, halved by the base to give the per-direction cap.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class CapSwitchWithSevenPositionsStepsCalculator : CapSwitchStepsCalculator
    {
        protected readonly IAdjustment<int> _digitalVolumeControlRangeAdjustment;

        public CapSwitchWithSevenPositionsStepsCalculator(IAdjustment<int> gain, IAdjustment<int> digitalVolumeControlRange)
            : base(gain)
        {
            _digitalVolumeControlRangeAdjustment = digitalVolumeControlRange;
        }

        public override int CurrentStepSize => GetDesiredStepSizeFromRange();

        protected override int AllowedNumberOfSteps => _digitalVolumeControlRangeAdjustment.Position / CurrentStepSize;

        private int GetDesiredStepSizeFromRange()
        {
            int digitalVolumeControlRange = _digitalVolumeControlRangeAdjustment.Position;
            // Range 16 gives step 4 and an allowance of 4, so 2 steps each way; range 12 gives
            // step 2 and an allowance of 6, so 3 each way.
            if ((LargestStepSize * DefaultNumberOfSteps) <= digitalVolumeControlRange)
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
