/*
 * Keeps the feedback cancellation sensitivity adjustment in step with the mode adjustment. The
 * adjustment framework calls Apply when the mode changes, and the public overload lets other code
 * run the same rule directly. Both reach one private method, which decides availability from the
 * mode and the environment of the preset given to the constructor, resets the sensitivity to High
 * if needed, and then sets Enabled.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation.Rules
{
    /// <summary>
    /// The sensitivity belongs to the adaptive canceller: it can be chosen only while the mode adapts (Adaptive, Subtle
    /// or Strong adaptation) in a preset whose environment is not disabled. When it becomes unavailable it returns to
    /// High, the sensitivity the other feedback rules restore; loading a session changes only its availability.
    /// </summary>
    public class FeedbackCancellationSensitivityDependsOnFeedbackCancellationModeRule : IAdjustmentPositionDependencyRule<FeedbackCancellationMode, FeedbackCancellationSensitivity>
    {
        /// <summary>
        /// The preset whose environment decides, together with the mode, whether the sensitivity
        /// can be chosen.
        /// </summary>
        private readonly IEnvironmentsFeaturePreset _environmentsFeaturePreset;

        public FeedbackCancellationSensitivityDependsOnFeedbackCancellationModeRule(IEnvironmentsFeaturePreset environmentsFeaturePreset)
        {
            _environmentsFeaturePreset = environmentsFeaturePreset.ThrowIfNull(nameof(environmentsFeaturePreset));
        }

        public void Apply(IReadOnlyAdjustment<FeedbackCancellationMode> changingAdjustment, PositionChangedEventArgs<FeedbackCancellationMode> positionChangeInfo, IAdjustment<FeedbackCancellationSensitivity> affectedAdjustment)
        {
            // Passes on the deserializing flag, so loading a session keeps the stored sensitivity.
            SetFeedbackCancellationSensitivity(changingAdjustment, affectedAdjustment, positionChangeInfo.IsDeserializing);
        }

        public void SetFeedbackCancellationSensitivity(IReadOnlyAdjustment<FeedbackCancellationMode> feedbackCancellationMode, IAdjustment<FeedbackCancellationSensitivity> feedbackCancellationSensitivity)
        {
            // Treated as not deserializing, so this call may reset the sensitivity to High.
            SetFeedbackCancellationSensitivity(feedbackCancellationMode, feedbackCancellationSensitivity, false);
        }

        private void SetFeedbackCancellationSensitivity(IReadOnlyAdjustment<FeedbackCancellationMode> feedbackCancellationMode, IAdjustment<FeedbackCancellationSensitivity> feedbackCancellationSensitivity, bool isDeserializing)
        {
            // If either adjustment is null, nothing changes, not even Enabled.
            if (feedbackCancellationMode == null || feedbackCancellationSensitivity == null)
            {
                return;
            }

            var isAdaptive = feedbackCancellationMode.Position.IsAnyOf(FeedbackCancellationMode.Adaptive, FeedbackCancellationMode.SubtleAdaptation, FeedbackCancellationMode.StrongAdaptation);
            // For example, StrongAdaptation in a disabled environment gives false.
            var canBeChosen = isAdaptive && !_environmentsFeaturePreset.Environment.Position.IsDisabledEnvironment;

            // The reset happens before Enabled changes and uses SetPositionEvenIfDisabled, so it
            // still applies to a sensitivity that is already disabled; it is skipped when the
            // position map has no High.
            if (!canBeChosen && !isDeserializing && feedbackCancellationSensitivity.PositionMap.ContainsPosition(FeedbackCancellationSensitivity.High))
            {
                feedbackCancellationSensitivity.SetPositionEvenIfDisabled(FeedbackCancellationSensitivity.High);
            }

            // Enabled is set on every call, including during deserialization.
            feedbackCancellationSensitivity.Enabled = canBeChosen;
        }
    }
}
