/*
 * Builds the firmware-update variant of the secondary "device disconnected" dialog. Unlike the
 * device-update variant, it always offers a single Close button, and its text depends only on the
 * side it is shown for.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess;

internal class FirmwareUpdateSecondaryDisconnectedMessageHandler : SideAwareMessageHandlerBase
{
    public FirmwareUpdateSecondaryDisconnectedMessageHandler(FittingSide fittingSide)
        : base(fittingSide)
    {
    }

    protected override string DialogAutomationName => "FirmwareUpdateSecondaryDeviceDisconnectedDialog";

    protected override string DialogTitle => UITranslator.GetString(ProFitStringKeys.DEVICE_DISCONNECTED_TITLE);

    protected override List<Controls.CustomMessageCore.WPFMessageBoxButton> GetDialogButtons()
    {
        // The only button is Close, which returns Cancel and is the default.
        return new List<Controls.CustomMessageCore.WPFMessageBoxButton>
        {
            new()
            {
                ButtonText = UITranslator.GetString(ProFitStringKeys.BUTTON_CLOSE),
                ButtonReturnValue = MessageBoxResult.Cancel,
                ButtonAutomationId = "Button_Close",
                IsDefault = true
            }
        };
    }

    protected override string GetDialogText()
    {
        // A binaural display uses the text without a side. A single side is formatted into the
        // pair message.
        if (ShowingForSide == FittingSide.Binaural)
        {
            return UITranslator.GetString(ProFitStringKeys.MESSAGE_DFU_UPDATE_DEVICE_DISCONNECTED_GENERIC_NO_SIDE);
        }

        return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.MESSAGE_DFU_UPDATE_DEVICE_DISCONNECTED_GENERIC_TWO_HA_PAIR), EnumToCatStringMapper.GetCommonSideString(ShowingForSide, true, SideStringPluralOption.Binaural));
    }
}
