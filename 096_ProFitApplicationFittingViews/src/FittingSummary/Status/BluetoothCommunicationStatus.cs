/*
 * Reports whether Bluetooth communication for the patient is blocked, using the
 * IsPatientBleBlocked adjustment of the fitting configuration feature. GetStatus is overridden to
 * show allowed or disabled text instead of the category label from the base class. The support
 * check and the base class's change subscription use the same adjustment.
 */
using System.Windows.Input;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    internal class BluetoothCommunicationStatus : AdjustmentFeatureStatus<bool>
    {
        public override ICommand GetNavigationCommand(FittingSummaryViewModel parentViewModel)
        {
            // Opens the Bluetooth communication dialog.
            return parentViewModel.ViewModelContext.NavigationServices.NavigateToBluetoothCommunicationDialog;
        }

        public override string GetStatus(IFittingInstrument fi)
        {
            // The hearing aid is read here without a null check, so the caller must supply an
            // instrument that has one.
            var bleBlockedAdjustment = fi.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature>()
                ?.IsPatientBleBlocked;

            // Without the feature or adjustment the status is null rather than the empty string
            // the base class returns.
            if (bleBlockedAdjustment == null)
                return null;

            // Position true means blocked, which shows the disabled label; false shows the allowed
            // label.
            return bleBlockedAdjustment.Position
                ? UITranslator.GetString(ProFitStringKeys.Bluetooth_DisabledLabel)
                : UITranslator.GetString(ProFitStringKeys.Bluetooth_AllowedLabel);
        }

        public override bool IsSupportedBy(IVirtualHearingAid vha)
        {
            return vha?.GetComponent<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature>()?.IsPatientBleBlocked != null;
        }

        public override string GetName(IVirtualHearingAid vha)
        {
            return UITranslator.GetString(ProFitStringKeys.BluetoothCommunication);
        }

        protected override IAdjustment<bool> GetAdjustment(IVirtualHearingAid vha)
        {
            return vha?.GetComponent<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature>()?.IsPatientBleBlocked;
        }
    }
}
