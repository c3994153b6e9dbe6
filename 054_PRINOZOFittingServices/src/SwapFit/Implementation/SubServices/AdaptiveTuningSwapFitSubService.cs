/*
 * Copies adaptive tuning settings from a source hearing aid during a swap fit. The tuning mode is
 * copied whenever the source has the feature, and the always-on setting only when both aids have
 * it.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.HearingAid;
using static PRINOZO.Fitting.Services.SwapFit.SwapFitExtensions;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;

public class AdaptiveTuningSwapFitSubService : SwapFitFeatureSubServiceBase
{
        [NeedsDependency]
        private readonly IAdaptiveTuningFeature _adaptiveTuningFeature = null!;

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IAdaptiveTuningFeature>();

            if (sourceFeature == null)
            {
                return;
            }

            _adaptiveTuningFeature.AdaptiveTuningMode.SwapFromAdjustment(sourceFeature.AdaptiveTuningMode, false);

            // A source without the always-on setting leaves the destination's value as it was.
            if (sourceFeature.AlwaysOnAdaptiveTuning == null)
            {
                return;
            }

            // The always-on setting is skipped when the destination with adaptive tuning
            // does not have it.
            _adaptiveTuningFeature.AlwaysOnAdaptiveTuning?.SwapFromAdjustment(sourceFeature.AlwaysOnAdaptiveTuning, false);
        }
}
