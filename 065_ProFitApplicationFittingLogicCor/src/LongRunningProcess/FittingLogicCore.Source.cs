using System.Globalization;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;

#nullable enable

namespace ProFit.Application.FittingLogicCore.LongRunningProcess
{
    /// <summary>
    /// Handles a scenario where we have lost connection to a device during the initial device update phase (before any
    /// update has started) and do NOT need to determine what the setlist view should be if we get-back-on-track.
    /// </summary>
    internal class DeviceUpdateInitialDisconnectedMessageHandler : SideAwareMessageHandlerBase
    {
        /// <summary>
        /// This is fixed at construction and chooses between the wireless and non-wireless message
        /// texts.
        /// </summary>
        private bool _isWireless;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceUpdateInitialDisconnectedMessageHandler"/> class.
        /// </summary>
        /// <param name="fittingSide">The <see cref="FittingSide"/> for the hearing aid we want to explain has lost connection to us.</param>
        /// <param name="isWireless">Whether or not it is a wireless dialog being shown.</param>
        public DeviceUpdateInitialDisconnectedMessageHandler(FittingSide fittingSide, bool isWireless)
            : base(fittingSide)
        {
            _isWireless = isWireless;
        }

        /// <inheritdoc />
        protected override string DialogAutomationName => "DeviceUpdateInitialDeviceDisconnectedDialog";

        /// <inheritdoc />
        protected override string DialogTitle => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MsgCaption_LostConnectToDevice);

        /// <inheritdoc />
        protected override System.Collections.Generic.List<WPFMessageBoxButton> GetDialogButtons()
        {
            return new System.Collections.Generic.List<WPFMessageBoxButton>
                   {
                       new WPFMessageBoxButton
                       {
                           ButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Ok),
                           ButtonReturnValue = System.Windows.MessageBoxResult.OK,
                           ButtonAutomationId = "Button_Ok",
                           IsDefault = true,
                       },
                   };
        }

        /// <inheritdoc />
        protected override string GetDialogText()
        {
            // Binaural uses one fixed message; any other side formats the side name into the
            // monaural message.
            if (ShowingForSide == FittingSide.Binaural)
            {
                if (!_isWireless)
                {
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Msg_BaseFirmwareUpdate_FailedFromConnectionLost_NoHHDfu);
                }
                else
                {
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Msg_BaseFirmwareUpdate_FailedFromConnectionLost);
                }
            }
            else
            {
                // The side string is placed into the translated message with the invariant
                // culture, so the text comes from the message and the side name only.
                return string.Format(CultureInfo.InvariantCulture, (_isWireless ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Msg_BaseFirmwareUpdate_FailedFromConnectionLostMonaural) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Msg_BaseFirmwareUpdate_FailedFromConnectionLost_NoHHDfu_Monaural)), EnumToCatStringMapper.GetCommonSideString(ShowingForSide, true, SideStringPluralOption.Binaural));
            }
        }
    }
}
