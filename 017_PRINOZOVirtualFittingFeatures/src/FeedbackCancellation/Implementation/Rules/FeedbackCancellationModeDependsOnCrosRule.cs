/*
 * Keeps the feedback cancellation mode in step with the CROS/BiCROS mode. Selecting Cros turns the
 * mode Off and disables it. Any other position hands enablement to the shared can-be-enabled rule
 * and, when the change leaves Cros, restores an adaptive mode with high sensitivity. The adaptive
 * mode comes from a delegate supplied by the caller.
 */
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.Extensions.System;
using System;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation.Rules
{
    public class FeedbackCancellationModeDependsOnCrosRule : IAdjustmentPositionDependencyRule<CrosBiCrosMode, FeedbackCancellationMode>
    {
        private readonly IAdjustment<FeedbackCancellationSensitivity> _sensitivityAdjustment;
        private readonly Func<FeedbackCancellationMode> _getAdaptiveMode;
        private readonly IFeedbackCancellationModeCanBeEnabledRule _feedbackCancellationModeCanBeEnabledRule;

        public FeedbackCancellationModeDependsOnCrosRule(IAdjustment<FeedbackCancellationSensitivity> sensitivityAdjustment, IFeedbackCancellationModeCanBeEnabledRule feedbackCancellationModeCanBeEnabledRule, Func<FeedbackCancellationMode> getAdaptiveMode)
        {
            // Optional and not null-checked; when it is null the sensitivity is left unchanged.
            _sensitivityAdjustment = sensitivityAdjustment;
            _getAdaptiveMode = getAdaptiveMode.ThrowIfNull(nameof(getAdaptiveMode));
            _feedbackCancellationModeCanBeEnabledRule = feedbackCancellationModeCanBeEnabledRule.ThrowIfNull(nameof(feedbackCancellationModeCanBeEnabledRule));
        }

        public void Apply(IReadOnlyAdjustment<CrosBiCrosMode> changingAdjustment, PositionChangedEventArgs<CrosBiCrosMode> positionChangeInfo, IAdjustment<FeedbackCancellationMode> affectedAdjustment)
        {
            var crosEnableAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            var feedbackCancellationMode = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            if (crosEnableAdjustment.Position == CrosBiCrosMode.Cros)
            {
                // While deserializing the stored position is kept, and only the Enabled flag is
                // forced to false.
                if (!positionChangeInfo.IsDeserializing)
                {
                    feedbackCancellationMode.SetPositionEvenIfDisabled(FeedbackCancellationMode.Off);
                }

                feedbackCancellationMode.Enabled = false;
            }
            else
            {
                _feedbackCancellationModeCanBeEnabledRule.Apply();

                // Restores the adaptive mode only on a live change away from Cros, and only if the
                // gate rule left the mode enabled; a change between two non-Cros positions keeps
                // the current mode.
                if (!positionChangeInfo.IsDeserializing && positionChangeInfo.OldPosition == CrosBiCrosMode.Cros && feedbackCancellationMode.Enabled)
                {
                    feedbackCancellationMode.Position = _getAdaptiveMode.Invoke();

                    if (_sensitivityAdjustment != null)
                    {
                        _sensitivityAdjustment.Position = FeedbackCancellationSensitivity.High;
                    }
                }
            }
        }
    }
}
