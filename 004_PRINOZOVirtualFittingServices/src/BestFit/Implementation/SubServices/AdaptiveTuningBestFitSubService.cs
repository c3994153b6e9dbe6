/*
 * Puts adaptive tuning into Dynamic mode and turns always-on adaptive tuning off, whatever preset
 * or other arguments are passed in.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class AdaptiveTuningBestFitSubService : BestFitSubServiceBase
    {
        [NeedsDependency] private readonly IAdaptiveTuningFeature _adaptiveTuningFeature;

        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            var adaptiveTuningMode = _adaptiveTuningFeature.AdaptiveTuningMode;
            // Both settings use SetPositionEvenIfDisabled rather than a plain Position write, and
            // each is skipped when the feature returns null.
            adaptiveTuningMode?.SetPositionEvenIfDisabled(AdaptiveTuningMode.Dynamic);

            var alwaysOnAdaptiveTuning = _adaptiveTuningFeature.AlwaysOnAdaptiveTuning;
            alwaysOnAdaptiveTuning?.SetPositionEvenIfDisabled(false);
        }

    }
}
