/*
 * Moves a constrained int adjustment to the position the changing adjustment reports. When that
 * position is disabled on the constrained map, the rule first nudges either a soft or a loud
 * unconstrained adjustment one step at a time in the same direction, then checks the target again.
 * Which one is nudged depends on dedicated-music mode, the environment, and where the target lies
 * relative to their current positions. NumberOfAttemptsLeftToMoveOneStep holds a retry budget that
 * restarts after each nudge that moves and ends the rule after three nudges in a row that change
 * nothing. The single-constraint rule reuses both that method and its constant.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PresetLinking;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    public class MirrorPositionRemovingDualCompressionConstraintRule : IAdjustmentPositionDependencyRule<int, int>
    {
        private readonly IAdjustment<int> _softUnconstrainedAdjustment;
        private readonly IAdjustment<int> _loudUnconstrainedAdjustment;
        private readonly Func<bool> _isDedicatedMusic;
        private readonly Func<EnvironmentName> _environmentFunc;
        /// <summary>
        /// Number of consecutive nudges that leave a position unchanged before the rule gives up.
        /// </summary>
        public const int NumberOfAttemptsForOneStepChange = 3;
        private readonly IPresetLinkingSuppression _presetLinkingSuppression;

        /// <summary>
        /// Soft and loud adjustments are required; the suppression object, dedicated-music check
        /// and environment getter may be null and are then skipped.
        /// </summary>
        public MirrorPositionRemovingDualCompressionConstraintRule(IAdjustment<int> softAdjustment, IAdjustment<int> loudAdjustment,
            IPresetLinkingSuppression presetLinkingSuppression, 
            Func<bool> isDedicatedMusic = null, Func<EnvironmentName> environmentFunc = null)
        {
            _softUnconstrainedAdjustment = softAdjustment.ThrowIfNull(nameof(softAdjustment));
            _loudUnconstrainedAdjustment = loudAdjustment.ThrowIfNull(nameof(loudAdjustment));
            _isDedicatedMusic = isDedicatedMusic;
            _environmentFunc = environmentFunc;
            _presetLinkingSuppression = presetLinkingSuppression;
        }

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment,
            PositionChangedEventArgs<int> positionChangeInfo,
            IAdjustment<int> affectedAdjustment)
        {
            var constrainedAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            var unconstrainedAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));

            var originalPosition = constrainedAdjustment.Position;
            var newPosition = positionChangeInfo.NewPosition;
            // Only the direction of travel is kept, giving a nudge of -1 or +1; an unchanged
            // position exits at once.
            var deltaPosition = Math.Sign(newPosition - originalPosition);
            if (deltaPosition == 0)
            {
                return;
            }

            // All nudges and the final move run inside one preset-linking suppression transaction,
            // disposed on every return path; with no suppression object the using statement
            // receives null and does nothing.
            using (_presetLinkingSuppression?.BeginPresetLinkingSuppressionTransaction(true, true))
            {
                var highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain = NumberOfAttemptsForOneStepChange;
                // The loop ends normally only once the target is enabled on the constrained map;
                // otherwise it exits by return.
                while (!constrainedAdjustment.PositionMap[newPosition].Enabled)
                {
                    // If the changing adjustment cannot hold the target either, nudging is not
                    // attempted and nothing is changed.
                    if (unconstrainedAdjustment != null && !unconstrainedAdjustment.PositionMap[newPosition].Enabled)
                    {
                        return;
                    }

                    var envName = _environmentFunc?.Invoke();

                    // In dedicated-music mode with the music environment, only the loud adjustment
                    // is nudged, whichever side the target lies on.
                    if (_isDedicatedMusic != null && _isDedicatedMusic() &&
                        envName == EnvironmentName.Music)
                    {
                        var originalLoudPosition = _loudUnconstrainedAdjustment.Position;
                        _loudUnconstrainedAdjustment.Position +=  deltaPosition;
                        highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain = NumberOfAttemptsLeftToMoveOneStep(_loudUnconstrainedAdjustment, originalLoudPosition,
                            highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain);
                        if (highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain != 0)
                        {
                            continue;
                        }

                        return;
                    }
                    // Otherwise the soft adjustment is nudged when the target is above it, the
                    // loud one when the target is below it, and for a target between them soft
                    // when moving down and loud when moving up.
                    if (newPosition > _softUnconstrainedAdjustment.Position)
                    {
                        var originalSoftPosition = _softUnconstrainedAdjustment.Position;
                        _softUnconstrainedAdjustment.Position += deltaPosition;
                        highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain = NumberOfAttemptsLeftToMoveOneStep(_softUnconstrainedAdjustment, originalSoftPosition,
                            highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain);
                        if (highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain != 0)
                        {
                            continue;
                        }

                        return;
                    }

                    if (newPosition < _loudUnconstrainedAdjustment.Position)
                    {
                        var originalLoudPosition = _loudUnconstrainedAdjustment.Position;
                        _loudUnconstrainedAdjustment.Position += deltaPosition;
                        highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain = NumberOfAttemptsLeftToMoveOneStep(_loudUnconstrainedAdjustment, originalLoudPosition,
                            highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain);
                        if (highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain != 0)
                        {
                            continue;
                        }

                        return;
                    }

                    if (deltaPosition < 0)
                    {
                        var originalSoftPosition = _softUnconstrainedAdjustment.Position;
                        _softUnconstrainedAdjustment.Position += deltaPosition;
                        highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain = NumberOfAttemptsLeftToMoveOneStep(_softUnconstrainedAdjustment, originalSoftPosition,
                            highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain);
                        if (highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain != 0)
                        {
                            continue;
                        }

                        return;
                    }

                    var originalLoudPosition2 = _loudUnconstrainedAdjustment.Position;
                    _loudUnconstrainedAdjustment.Position += deltaPosition;
                    highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain = NumberOfAttemptsLeftToMoveOneStep(_loudUnconstrainedAdjustment, originalLoudPosition2,
                        highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain);
                    // This last branch falls through to the loop condition instead of using
                    // continue, with the same effect.
                    if (highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain == 0)
                    {
                        return;
                    }
                }

                // Reached only after the loop condition fails, so the target is enabled on the
                // constrained map.
                constrainedAdjustment.Position = newPosition;
            }
        }

        /// <summary>
        /// A nudge that moves resets the budget to 3; nudges that leave the position unchanged take
        /// it from 3 to 2 to 1 to 0, and the caller returns at 0, so three such nudges in a row
        /// abort the change.
        /// </summary>
        public static int NumberOfAttemptsLeftToMoveOneStep(IAdjustment<int> adjustment, int originalPosition, int timesLeft)
        {
            var didMoveOneStep = adjustment.Position != originalPosition;
            var highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain =
                didMoveOneStep ? NumberOfAttemptsForOneStepChange : timesLeft - 1;

            return highestAllowedNumberOfAttemptsLeftToMoveToNotSoEasyGain;
        }
    }
}
