/*
 * Sets up this side's step size from the digital rotary flag. When the flag is true, it copies the
 * step size from the other side, limits this side's position map to the positions the other side
 * lists, and then disables the adjustment. When the flag is false, it enables the adjustment and
 * every position and selects the last ordered position.
 */
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class StepSizeDependsOnFunctionsLikeDigitalRotaryPositionRule : IAdjustmentPositionDependencyRule<bool, int>
    {
        private readonly IReadOnlyAdjustment<int> _otherSideStepSize;
        #region Constructors

        public StepSizeDependsOnFunctionsLikeDigitalRotaryPositionRule(IReadOnlyAdjustment<int> otherSideStepSize)
        {
            _otherSideStepSize = otherSideStepSize.ThrowIfNull(nameof(otherSideStepSize));
        }
        #endregion

        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var shouldAidFunctionLikeDigitalRotary = changingAdjustment.Position;
            var stepSizeAdjustment = affectedAdjustment;

            ApplyShouldFunctionLikeDigitalRotary(shouldAidFunctionLikeDigitalRotary, stepSizeAdjustment);
        }

        public void ApplyShouldFunctionLikeDigitalRotary(bool shouldAidFunctionLikeDigitalRotary, IAdjustment<int> stepSizeAdjustment)
        {
            if (shouldAidFunctionLikeDigitalRotary)
            {
                // Enabled first so the copied position and the map changes are made on an enabled
                // adjustment; it is disabled again once it mirrors the other side.
                stepSizeAdjustment.Enabled = true;
            
                stepSizeAdjustment.Position = _otherSideStepSize.Position;

                var otherSideEnabledPositions = _otherSideStepSize.PositionMap.OrderedPositions;
            
                foreach (var position in stepSizeAdjustment.PositionMap.ToOrderedEnumerable())
                {
                    // Example: the other side lists positions 1 and 2 and this side has 1, 2 and
                    // 3, so position 3 becomes disabled. The position was copied before this
                    // filtering.
                    position.Value.Enabled = otherSideEnabledPositions.Contains(position.Key);
                }

                stepSizeAdjustment.Enabled = false;
            }
            else
            {
                stepSizeAdjustment.Enabled = true;

                foreach (var position in stepSizeAdjustment.PositionMap.ToOrderedEnumerable())
                {
                    position.Value.Enabled = true;
                }

                // Selects the last entry of OrderedPositions, after all positions have been
                // re-enabled.
                stepSizeAdjustment.Position = stepSizeAdjustment.PositionMap.OrderedPositions.Last();
            }
        }
    }
}
