// Written here: the gain acclimation swap-fit sub-service for this generation's feature (manual and automatic
// sub-features), in the shape of the other swap-fit sub-services. GainAcclimationSwapFitSubService.cs beside it
// is written against a feature of another generation and stays out of the build.
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class GainAcclimationSwapFitSubService : SwapFitFeatureSubServiceBase
    {
        [NeedsDependency]
        private readonly IGainAcclimationFeature _gainAcclimationFeature = null!;

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IGainAcclimationFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            _gainAcclimationFeature.ManualGainAcclimation.ExperienceLevel.SwapFromAdjustment(sourceFeature.ManualGainAcclimation.ExperienceLevel);
            _gainAcclimationFeature.ManualGainAcclimation.InitialFitExperienceLevel.SwapFromAdjustment(sourceFeature.ManualGainAcclimation.InitialFitExperienceLevel);

            // The automatic sub-feature is optional on either side.
            var sourceAutomatic = sourceFeature.AutomaticGainAcclimation;
            var automatic = _gainAcclimationFeature.AutomaticGainAcclimation;
            if (sourceAutomatic == null || automatic == null)
            {
                return;
            }

            automatic.IsEnabled.SwapFromAdjustment(sourceAutomatic.IsEnabled);
            automatic.IsPaused.SwapFromAdjustment(sourceAutomatic.IsPaused);
            automatic.StartingLevel.SwapFromAdjustment(sourceAutomatic.StartingLevel);
            automatic.Duration.SwapFromAdjustment(sourceAutomatic.Duration);
        }
    }
}
