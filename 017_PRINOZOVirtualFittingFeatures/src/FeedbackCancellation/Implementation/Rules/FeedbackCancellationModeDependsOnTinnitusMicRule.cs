/*
 * Keeps the feedback cancellation mode in step with the tinnitus microphone-muted flag. Muting
 * forces the mode Off and leaves it disabled. Unmuting hands enablement to the shared
 * can-be-enabled rule and then sets an adaptive mode with high sensitivity whenever the gate left
 * the mode enabled outside deserialization. Unlike the CROS rule, this does not depend on the old
 * position.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation.Rules
{
    public class FeedbackCancellationModeDependsOnTinnitusMicRule : IAdjustmentPositionDependencyRule<bool, FeedbackCancellationMode>
    {
        private readonly IAdjustment<FeedbackCancellationSensitivity> _sensitivityAdjustment;
        private readonly Func<FeedbackCancellationMode> _getAdaptiveMode;
        private readonly IFeedbackCancellationModeCanBeEnabledRule _feedbackCancellationModeCanBeEnabledRule;

        public FeedbackCancellationModeDependsOnTinnitusMicRule(IAdjustment<FeedbackCancellationSensitivity> sensitivityAdjustment, IFeedbackCancellationModeCanBeEnabledRule feedbackCancellationModeCanBeEnabledRule, Func<FeedbackCancellationMode> getAdaptiveMode)
        {
            // Optional; null leaves the sensitivity untouched.
            _sensitivityAdjustment = sensitivityAdjustment;
            _getAdaptiveMode = getAdaptiveMode.ThrowIfNull(nameof(getAdaptiveMode));
            _feedbackCancellationModeCanBeEnabledRule = feedbackCancellationModeCanBeEnabledRule.ThrowIfNull(nameof(feedbackCancellationModeCanBeEnabledRule));
        }

        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<FeedbackCancellationMode> affectedAdjustment)
        {
            var tinnitusMicMutedAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            var feedbackCancellationMode = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            if (!tinnitusMicMutedAdjustment.Position)
            {
                _feedbackCancellationModeCanBeEnabledRule.Apply();

                // Skipped while loading, and skipped when the gate rule left the mode disabled,
                // for example because of a CROS or environment block.
                if (!positionChangeInfo.IsDeserializing && feedbackCancellationMode.Enabled)
                {
                    feedbackCancellationMode.Position = _getAdaptiveMode.Invoke();

                    if (_sensitivityAdjustment != null)
                    {
                        _sensitivityAdjustment.Position = FeedbackCancellationSensitivity.High;
                    }
                }
            }
            else
            {
                if (!positionChangeInfo.IsDeserializing)
                {
                    // Enabled is raised first and the plain Position setter writes Off, rather
                    // than the even-if-disabled setter used in the other rules; the mode is
                    // disabled again right after.
                    feedbackCancellationMode.Enabled = true;
                    feedbackCancellationMode.Position = FeedbackCancellationMode.Off;
                }

                // Runs even while deserializing, so a muted microphone always leaves the mode
                // disabled while the loaded position stays.
                feedbackCancellationMode.Enabled = false;
            }
        }
    }
}
