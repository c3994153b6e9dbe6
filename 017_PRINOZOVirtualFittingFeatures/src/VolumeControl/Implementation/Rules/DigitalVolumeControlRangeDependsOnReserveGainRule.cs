/*
 * Derives the digital volume control range from the dynamic reserve gain. The range starts at
 * twice the reserve position. If the current step size would give fewer than four steps across it,
 * the range is replaced by the first ordered range position that gives at least four. The step
 * size adjustment is supplied at construction and read at every Apply, so the result depends on
 * both settings.
 */
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class DigitalVolumeControlRangeDependsOnReserveGainRule : IAdjustmentPositionDependencyRule<int, int>
    {
        public DigitalVolumeControlRangeDependsOnReserveGainRule(IAdjustment<int> stepSizeAdjustment)
        {
            stepSizeAdjustment.ThrowIfNull(nameof(stepSizeAdjustment));
            _stepSizeAdjustment = stepSizeAdjustment;
        }

        /// <inheritdoc />
        public void Apply(
            IReadOnlyAdjustment<int> changingAdjustment,
            PositionChangedEventArgs<int> positionChangeInfo,
            IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var dynamicReserveGain = changingAdjustment;
            var digitalRange = affectedAdjustment;

            var dynamicReservePosition = dynamicReserveGain.Position;
            var electronicDynamicRangePosition = dynamicReservePosition * 2;

            // this number is guaranteed to be available, but might not have *enough steps available using the current volume control step size adjustment*
            var currentStepSize = _stepSizeAdjustment.Position;
            // Example: reserve 6 gives range 12. With step size 4 that is 3 steps, below the
            // required four, so another range is searched for.
            if (GetNumberOfStepsAvailable(electronicDynamicRangePosition, currentStepSize) < RequiredNumberOfSteps)
            {
                // First throws InvalidOperationException if no position in the map reaches four
                // steps.
                electronicDynamicRangePosition = digitalRange
                    .PositionMap.OrderedPositions.First(
                        range => GetNumberOfStepsAvailable(range, currentStepSize) >= RequiredNumberOfSteps);
            }
            
            digitalRange.Position = electronicDynamicRangePosition;
        }

        /// <summary>
        /// This is integer division, so partial steps are dropped: range 14 with step 4 counts as 3
        /// steps.
        /// </summary>
        private static int GetNumberOfStepsAvailable(int desiredRangePosition, int stepSize)
        {
            return desiredRangePosition / stepSize;
        }

        private const int RequiredNumberOfSteps = 4;
        private readonly IAdjustment<int> _stepSizeAdjustment;
    }
}
