/*
 * Shows the motion-based optimization flag of the advanced environment classification component as
 * an on/off fitting summary line, with navigation to the sound manager. Support depends on the
 * flag adjustment itself being enabled, not just on the component existing.
 */
namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    using System.Windows.Input;
    using PRINOZO.VirtualFitting.Features;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.AEC;
    using PRINOZO.VirtualFitting.HearingAid;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Controls.General.WPF;
    using ProFit.Framework.Components;
    using PRINOZO.Common.Extensions.System;
    using ProFitStringEnums;

    internal class MotionBasedOptimizationStatus : AdjustmentFeatureStatus<bool>
    {
        protected override IAdjustment<bool> GetAdjustment(IVirtualHearingAid vha)
        {
            return vha?.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.ImuMotionAdaptationEnabled;
        }

        public override bool IsSupportedBy(IVirtualHearingAid vha)
        {
            // A missing hearing aid, component or adjustment gives null, which ?? turns into
            // unsupported.
            return GetAdjustment(vha)?.Enabled ?? false;
        }

        public override string GetName(IVirtualHearingAid vha)
        {
            return UITranslator.GetString(ProFitStringKeys.NM_CM_MOTION_BASED_OPTIMIZATION);
        }

        public override string GetStatus(IFittingInstrument fi)
        {
            // Reading Position through ?. makes it a nullable bool, so null here means the
            // adjustment could not be found.
            var state = GetAdjustment(fi.VirtualHearingAid)?.Position;
            if (state == null)
            {
                // No status text is produced when there is no adjustment, instead of defaulting to
                // off.
                return null;
            }
            return state.Value
                ? UITranslator.GetString(ProFitStringKeys.NM_CM_ON)
                : UITranslator.GetString(ProFitStringKeys.NM_CM_OFF);
        }

        public override ICommand GetNavigationCommand(FittingSummaryViewModel parentViewModel)
        {
            return parentViewModel.GetNavigationCommand(commands => commands.NavigateToSoundManager);
        }
    }
}
