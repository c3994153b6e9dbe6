/*
 * Reports an instrument's CROS role, read from the device type of the CROS feature. The entry is
 * supported only when a type is present and it is not NotApplicable. The status maps Receiver and
 * Transmitter to their labels.
 */
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    internal class CrosStatus : IFeatureStatus<CrosDeviceType>
    {
        /// <summary>
        /// The result is nullable, so a missing hearing aid or CROS feature gives null rather than
        /// a device type.
        /// </summary>
        private CrosDeviceType? GetPosition(IVirtualHearingAid vha)
        {
            return vha?.GetComponent<ICrosFeature>()?.CrosDeviceType;
        }

        public bool IsSupportedBy(IVirtualHearingAid vha)
        {
            var position = GetPosition(vha);
            // Both a missing type and NotApplicable count as unsupported.
            return position != null && position != CrosDeviceType.NotApplicable;
        }

        public string GetName(IVirtualHearingAid vha)
        {
            return UITranslator.GetString(ProFitStringKeys.Cros_Option_Header);
        }

        public string GetStatus(IFittingInstrument fi)
        {
            var position = GetPosition(fi.VirtualHearingAid);

            // A null position falls to the default case and gives null. The NotApplicable case is
            // reached only when GetStatus is called without the support check passing first.
            switch (position)
            {
                case CrosDeviceType.NotApplicable:
                    return UITranslator.GetString(ProFitStringKeys.CrosFeatureDisabled_NoPairing);
                case CrosDeviceType.Receiver:
                    return UITranslator.GetString(ProFitStringKeys.StereoDip_ReceiverDevice);
                case CrosDeviceType.Transmitter:
                    return UITranslator.GetString(ProFitStringKeys.StereoDip_TransmitDevice);
                default:
                    return null;
            }
        }

        public ICommand GetNavigationCommand(FittingSummaryViewModel parentViewModel)
        {
            // Navigation goes through the parent view model's helper, which picks the CROS
            // command.
            return parentViewModel.GetNavigationCommand(commands => commands.NavigateToCros);
        }
    }
}
