using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation.Rules
{
    /// <summary>
    /// Mid-frequency management works with the feedback canceller, so it can be chosen only while the mode is on; with
    /// the mode Off (or None) it is switched off and disabled. Turning it on is left to
    /// <see cref="MidFrequencyManagementStateDependsOnFeedbackPotentialRule"/>.
    /// </summary>
    public class MidFrequencyManagementEnabledDependsOnFbcModeRule
    {
        private readonly IAdjustment<bool> _midFrequencyManagementEnabled;
        private readonly IReadOnlyAdjustment<FeedbackCancellationMode> _feedbackCancellationMode;

        public MidFrequencyManagementEnabledDependsOnFbcModeRule(IAdjustment<bool> midFrequencyManagementEnabled, IReadOnlyAdjustment<FeedbackCancellationMode> feedbackCancellationMode)
        {
            _midFrequencyManagementEnabled = midFrequencyManagementEnabled.ThrowIfNull(nameof(midFrequencyManagementEnabled));
            _feedbackCancellationMode = feedbackCancellationMode.ThrowIfNull(nameof(feedbackCancellationMode));
        }

        public void Apply()
        {
            var mode = _feedbackCancellationMode.Position;
            var isFeedbackCancellationOn = mode != FeedbackCancellationMode.Off && mode != FeedbackCancellationMode.None;

            if (!isFeedbackCancellationOn && _midFrequencyManagementEnabled.Position)
            {
                _midFrequencyManagementEnabled.SetPositionEvenIfDisabled(false);
            }

            _midFrequencyManagementEnabled.Enabled = isFeedbackCancellationOn;
        }
    }
}
