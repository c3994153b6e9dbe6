/*
 * Moves the constrained adjustment to the reported new position. While that target is still
 * disabled on the constrained map, it nudges one moderate unconstrained adjustment one step in the
 * same direction and checks again. It stops without moving the constrained adjustment when the
 * changing adjustment also has the target disabled, or when three consecutive nudges leave the
 * moderate position unchanged. That retry counter is shared with the dual-constraint rule.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PresetLinking;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    public class MirrorPositionRemovingSingleCompressionConstraintRule : IAdjustmentPositionDependencyRule<int, int>
    {
        private readonly IAdjustment<int> _moderateUnconstrainedAdjustment;
        private readonly IPresetLinkingSuppression _presetLinkingSuppression;

        /// <summary>
        /// The constraining adjustment is required; the suppression object may be null, in which
        /// case no transaction is opened.
        /// </summary>
        public MirrorPositionRemovingSingleCompressionConstraintRule(IAdjustment<int> constrainingAdjustment, IPresetLinkingSuppression presetLinkingSuppression)
        {
            _presetLinkingSuppression = presetLinkingSuppression;
            _moderateUnconstrainedAdjustment = constrainingAdjustment.ThrowIfNull(nameof(constrainingAdjustment));
        }

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, 
            PositionChangedEventArgs<int> positionChangeInfo, 
            IAdjustment<int> affectedAdjustment)
        {
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));
            var constrainedAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            var unconstrainedAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            var originalPosition = constrainedAdjustment.Position;
            var newPosition = positionChangeInfo.NewPosition;
            // The sign of the difference sets the nudge to -1 or +1; equal positions end the rule
            // at once.
            var deltaPosition = Math.Sign(newPosition - originalPosition);
            if (deltaPosition == 0)
            {
                return;
            }

            // The using disposes the transaction on every return, including early exits from
            // inside the loop.
            using (_presetLinkingSuppression?.BeginPresetLinkingSuppressionTransaction(true, true))
            {
                var highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain = MirrorPositionRemovingDualCompressionConstraintRule.NumberOfAttemptsForOneStepChange;
                while (!constrainedAdjustment.PositionMap[newPosition].Enabled)
                {
                    // When the changing adjustment itself has the target disabled, nudging cannot
                    // help, so the rule stops before touching anything.
                    if (!unconstrainedAdjustment.PositionMap[newPosition].Enabled)
                    {
                        return;
                    }
                    var originalModeratePosition = _moderateUnconstrainedAdjustment.Position;
                    _moderateUnconstrainedAdjustment.Position += deltaPosition;
                    highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain = MirrorPositionRemovingDualCompressionConstraintRule.NumberOfAttemptsLeftToMoveOneStep(_moderateUnconstrainedAdjustment, originalModeratePosition,
                        highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain);
                    if (highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain != 0)
                    {
                        continue;
                    }

                    return;
                }

                // Only reached once the target is enabled on the constrained map.
                constrainedAdjustment.Position = newPosition;
            }
        }
    }
}
