/*
 * Supplies volume-control step counts where both the step size and the downward range come from
 * their own adjustments, while upward counting and the dynamic reserve gain handling stay with the
 * base calculator.
 */
using System;

using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class AdjustableAttenuationStepsCalculator : CommonStepsCalculator
    {
        private readonly IAdjustment<int> _stepSizeAdjustment;
        private readonly IAdjustment<int> _attenuationLimitAdjustment;

        public AdjustableAttenuationStepsCalculator(
            IAdjustment<int> gain,
            IAdjustment<int> stepSize,
            IAdjustment<int> attenuationLimit,
            IAdjustment<int> dynamicReserveGain)
            : base(gain, dynamicReserveGain)
        {
            _stepSizeAdjustment = stepSize;
            _attenuationLimitAdjustment = attenuationLimit;
        }

        public override int CurrentStepSize => _stepSizeAdjustment.Position;

        /// <summary>
        /// Downward steps are the attenuation limit divided by the step size, truncated and made
        /// positive; e.g. a limit of -12 with step 4 gives -3, reported as 3.
        /// </summary>
        public override int NumberOfUsableStepsDownward =>
            Math.Abs(_attenuationLimitAdjustment.Position / _stepSizeAdjustment.Position);
    }
}
