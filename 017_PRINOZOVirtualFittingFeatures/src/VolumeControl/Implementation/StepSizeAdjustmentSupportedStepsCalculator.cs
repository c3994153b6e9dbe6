/*
 * Step calculator that reads the step size straight from a step size adjustment and keeps the base
 * rules, so upward steps still include the dynamic reserve gain when one is supplied.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class StepSizeAdjustmentSupportedStepsCalculator : CommonStepsCalculator
    {
        private readonly IAdjustment<int> _stepSizeAdjustment;

        public StepSizeAdjustmentSupportedStepsCalculator(
            IAdjustment<int> gain,
            IAdjustment<int> stepSize,
            IAdjustment<int> dynamicReserveGain)
            : base(gain, dynamicReserveGain)
        {
            _stepSizeAdjustment = stepSize;
        }

        public override int CurrentStepSize => _stepSizeAdjustment.Position;
    }
}
