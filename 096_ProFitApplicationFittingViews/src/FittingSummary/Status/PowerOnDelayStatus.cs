/*
 * Presents the power-on delay adjustment of the power management component as a fitting summary
 * line, with navigation to the user controls power-on delay page.
 */
namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    using System.Windows.Input;
    using PRINOZO.VirtualFitting.Features;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.PowerManagement;
    using PRINOZO.VirtualFitting.HearingAid;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Controls.General.WPF;
    using ProFit.Framework.Components;
    using PRINOZO.Common.Extensions.System;
    using ProFitStringEnums;

    internal class PowerOnDelayStatus : AdjustmentFeatureStatus<PowerOnDelayLength>
    {

        protected override IAdjustment<PowerOnDelayLength> GetAdjustment(IVirtualHearingAid vha)
        {
            // Null when the hearing aid or its power management component is missing, and
            // IsSupportedBy relies on that.
            return vha?.GetComponent<IPowerManagementFeature>()?.PowerOnDelay;
        }

        public override bool IsSupportedBy(IVirtualHearingAid vha)
        {
            // Support is simply that the adjustment exists, without checking whether it is
            // enabled.
            return GetAdjustment(vha) != null;
        }

        public override string GetName(IVirtualHearingAid vha)
        {
            return UITranslator.GetString(ProFitStringKeys.NM_CM_POWER_ON_DELAY);
        }

        public override ICommand GetNavigationCommand(FittingSummaryViewModel parentViewModel)
        {
            return parentViewModel.GetNavigationCommand(commands => commands.NavigateToUserControlsPowerOnDelay);
        }
    }
}
