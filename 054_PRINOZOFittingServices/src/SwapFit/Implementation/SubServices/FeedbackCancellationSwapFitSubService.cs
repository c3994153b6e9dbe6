/*
 * Copies feedback-cancellation mode and sensitivity into each destination preset picked by
 * ForEachSupportedPreset, taking the values from the source preset the preset map selects. There
 * are no feature-wide settings here, and nothing changes when the source lacks the component.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class FeedbackCancellationSwapFitSubService : FeatureWithPresetsSwapFitSubServiceBase
    {
        [NeedsDependency]
        private readonly IFeedbackCancellationFeature _feedbackCancellationFeature;

        /// <summary>
        /// Ordered after the directionality sub-service, so directionality's per-preset copy has
        /// already run.
        /// </summary>
        public override IReadOnlyList<System.Type> NeedsToRunAfter => new[]
        {
            typeof(DirectionalitySwapFitSubService)
        };

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IFeedbackCancellationFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            ForEachSupportedPreset(_feedbackCancellationFeature, (IFeedbackCancellationFeaturePreset destPreset, int sourceIndex) =>
            {
                var fromPreset = sourceFeature.FeaturePresets[sourceIndex];
                // Within each preset, mode is swapped before sensitivity.
                destPreset.FeedbackCancellationMode.SwapFromAdjustment(fromPreset.FeedbackCancellationMode);
                destPreset.FeedbackCancellationSensitivity.SwapFromAdjustment(fromPreset.FeedbackCancellationSensitivity);
            }, isDuringReceiverChange, presetMap);
        }
    }
}
