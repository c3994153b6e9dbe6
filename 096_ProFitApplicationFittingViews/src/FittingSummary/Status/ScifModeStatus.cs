/*
 * Builds the fitting summary line for the SCIF mode flag of the fitting configuration component: a
 * translated name, an on/off status, a support check and an optional navigation command. A
 * navigation command is returned only when the UI configuration enables the SCIF mode feature, so
 * callers may receive null. Support is decided by IsScifAllowed, while the status text also
 * requires a compatibility other than None.
 */
using PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation.Enums;

namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    using System.Windows.Input;
    using PRINOZO.VirtualFitting.Features;
    using PRINOZO.VirtualFitting.Features.FittingConfiguration;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.HearingAid;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Controls.General.WPF;
    using ProFit.Framework.Components;
    using PRINOZO.Common.Extensions.System;
    using ProFit.Resources.GlobalResources;
    using ProFitStringEnums;

    internal class ScifModeStatus : AdjustmentFeatureStatus<bool>
    {
        public override ICommand GetNavigationCommand(FittingSummaryViewModel parentViewModel)
        {
            // A null command leaves the summary line without a navigation target.
            if (!UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.ScifMode))
            {
                return null;
            }
            return parentViewModel.GetNavigationCommand(commands => commands.NavigateToScifModeDialog);
        }

        public override string GetStatus(IFittingInstrument fi)
        {
            var fc = fi.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>();

            // Compatibility is checked here rather than in IsSupportedBy; a missing component or
            // None compatibility yields no status text.
            if (fc == null || fc.ScifCompatibility == ScifCompatibility.None)
            {
                return null;
            }
            // The flag is negated, so false maps to the off text and true to the on text.
            return !fc.IsScifEnabled.Position
                ? UITranslator.GetString(ProFitStringKeys.NM_CM_OFF)
                : UITranslator.GetString(ProFitStringKeys.NM_CM_ON);
        }

        public override bool IsSupportedBy(IVirtualHearingAid vha)
        {
            // Comparing with == true maps a missing hearing aid or component (null) to false.
            return vha?.GetComponent<IFittingConfigurationFeature>()?.IsScifAllowed == true;
        }

        public override string GetName(IVirtualHearingAid vha)
        {
            return UITranslator.GetString(ProFitStringKeys.NM_CM_SCIF);
        }

        protected override IAdjustment<bool> GetAdjustment(IVirtualHearingAid vha)
        {
            return vha?.GetComponent<IFittingConfigurationFeature>()?.IsScifEnabled;
        }
    }
}
