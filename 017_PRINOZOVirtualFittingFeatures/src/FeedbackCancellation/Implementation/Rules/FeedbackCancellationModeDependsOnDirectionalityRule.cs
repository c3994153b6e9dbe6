/*
 * Enables or disables the Static feedback cancellation position depending on the directionality
 * mode and on whether the feedback canceller has been initialized. When Static becomes unavailable
 * it moves the mode off Static to an adaptive mode. Apply null-checks both adjustments and passes
 * them to the public SetFeedbackCancellationMode, which can also be called directly with a null
 * directionality adjustment.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.Extensions.System;
using System;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation.Rules
{
    public class FeedbackCancellationModeDependsOnDirectionalityRule : IAdjustmentPositionDependencyRule<DirectionalityMode, FeedbackCancellationMode>
    {
        private readonly IFeedbackCancellationFeature _feedbackCancellationFeature;
        private readonly Func<FeedbackCancellationMode> _getAdaptiveMode;

        public FeedbackCancellationModeDependsOnDirectionalityRule(IFeedbackCancellationFeature feedbackCancellationFeature, Func<FeedbackCancellationMode> getAdaptiveMode)
        {
            _feedbackCancellationFeature = feedbackCancellationFeature.ThrowIfNull(nameof(feedbackCancellationFeature));
            _getAdaptiveMode = getAdaptiveMode.ThrowIfNull(nameof(getAdaptiveMode));
        }

        public void Apply(IReadOnlyAdjustment<DirectionalityMode> changingAdjustment, PositionChangedEventArgs<DirectionalityMode> positionChangeInfo, IAdjustment<FeedbackCancellationMode> affectedAdjustment)
        {
            var directionalityModeAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            var feedbackCancellationModeAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            SetFeedbackCancellationMode(directionalityModeAdjustment, feedbackCancellationModeAdjustment, positionChangeInfo.IsDeserializing);
        }


        public void SetFeedbackCancellationMode(IReadOnlyAdjustment<DirectionalityMode> directionalityModeAdjustment, IAdjustment<FeedbackCancellationMode> feedbackCancellationModeAdjustment, bool isDeserializing)
        {
            // When the mode adjustment has no Static position there is nothing to gate and nothing
            // changes.
            if (feedbackCancellationModeAdjustment.PositionMap.ContainsPosition(FeedbackCancellationMode.Static))
            {
                // A null directionality adjustment counts as no dynamic directionality.
                var dynamicDirectionalityInUse =
                  directionalityModeAdjustment?.Position
                    .IsAnyOf(DirectionalityMode.Dynamic, DirectionalityMode.Adaptive) ?? false;

                // Static is allowed only when the canceller is Initialized and directionality is
                // neither Dynamic nor Adaptive; for example, Initialized with Adaptive
                // directionality gives false.
                var staticFeedbackCancellerModeEnabled =
                  _feedbackCancellationFeature.FeedbackCancellerInitializationState ==
                    FeedbackCancellerInitializationState.Initialized
                    && !dynamicDirectionalityInUse;

                // The mode is moved off Static before Static is disabled below, and only outside
                // deserialization, so loaded settings keep Static even when it ends up disabled.
                if (!isDeserializing
                    && !staticFeedbackCancellerModeEnabled
                    && feedbackCancellationModeAdjustment.Position == FeedbackCancellationMode.Static)
                {
                    feedbackCancellationModeAdjustment.Position = _getAdaptiveMode.Invoke();
                }

                feedbackCancellationModeAdjustment.PositionMap[FeedbackCancellationMode.Static].Enabled =
                  staticFeedbackCancellerModeEnabled;
            }
        }
    }
}
