/*
 * Reports the automatic gain acclimation state of an instrument. The entry appears only when the
 * experience manager is supported and the instrument's gain acclimation feature is in automatic
 * mode, and the status is that state's translated text.
 */
using System.Windows.Input;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.ExperienceManager;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    internal class AutomaticGainAcclimationStatus : IFeatureStatus<int>
    {
        private AutomaticGainAcclimationState GetState(IVirtualHearingAid vha)
        {
            // A missing hearing aid or gain acclimation feature is read as Off.
            return vha?.GetComponent<IGainAcclimationFeature>()?.AutomaticGainAcclimation.State ?? AutomaticGainAcclimationState.Off;
        }

        public string GetName(IVirtualHearingAid vha)
        {
            return UITranslator.GetString(ProFitStringKeys.ExperienceManager_SummaryVolumeLabel);
        }

        public ICommand GetNavigationCommand(FittingSummaryViewModel parentViewModel)
        {
            // Navigation goes through the parent view model's helper, which picks the experience
            // manager command.
            return parentViewModel.GetNavigationCommand(nav => nav.NavigateToExperienceManager);
        }

        public string GetStatus(IFittingInstrument fi)
        {
            // An unsupported instrument gives an empty string.
            return IsSupportedBy(fi.VirtualHearingAid) ? AutoAcclimationSingleSideViewModel.GetTranslatedStateString(GetState(fi.VirtualHearingAid)) : string.Empty;
        }

        public bool IsSupportedBy(IVirtualHearingAid vha)
        {
            // The comparison with true treats a missing feature, where the value is null, as not
            // supported.
            return BirthDateManager.IsExperienceManagerSupported() && vha?.GetComponent<IGainAcclimationFeature>()?.IsInAutomaticMode == true;
        }
    }
}
