/*
 * Ties the manual gain acclimation experience level adjustment to a fitting summary status line.
 * The line gets a translated name and a command that navigates to the experience manager. Both the
 * adjustment lookup and the support check tolerate a null hearing aid or a missing gain
 * acclimation component.
 */
namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    using System.Windows.Input;
    using PRINOZO.VirtualFitting.Features;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.GainAcclimation;
    using PRINOZO.VirtualFitting.HearingAid;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Controls.General.WPF;
    using ProFit.Framework.Components;
    using PRINOZO.Common.Extensions.System;
    using ProFitStringEnums;

    internal class ManualGainAcclimationStatus : AdjustmentFeatureStatus<GainExperience>
    {
        protected override IAdjustment<GainExperience> GetAdjustment(IVirtualHearingAid vha)
        {
            // Yields null when the hearing aid or its gain acclimation component is missing.
            return vha?.GetComponent<IGainAcclimationFeature>()?.ManualGainAcclimation.ExperienceLevel;
        }
        
        public override string GetName(IVirtualHearingAid vha)
        {
            return UITranslator.GetString(ProFitStringKeys.NM_CM_USER_EXPERIENCE);
        }

        public override ICommand GetNavigationCommand(FittingSummaryViewModel parentViewModel)
        {
            return parentViewModel.GetNavigationCommand(nav => nav.NavigateToExperienceManager);
        }
        public override bool IsSupportedBy(IVirtualHearingAid vha)
        {
            // A missing component gives null, and null != true, so the line still counts as
            // supported when the global check passes; only automatic mode excludes it.
            return BirthDateManager.IsExperienceManagerSupported() && vha?.GetComponent<IGainAcclimationFeature>()?.IsInAutomaticMode != true;
        }
    }
}
