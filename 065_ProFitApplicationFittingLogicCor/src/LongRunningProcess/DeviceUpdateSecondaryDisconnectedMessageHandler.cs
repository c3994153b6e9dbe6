/*
 * Builds the secondary "device disconnected" dialog for a device update. The buttons and text
 * depend on whether the dialog is shown for the side the handler was created for. Shown for its
 * own side, the dialog only offers Close and a generic disconnected message. Shown for a different
 * side, it offers Yes and Cancel with text that names the shown side and the opposite side.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Framework.Components;
using ProFitStringEnums;
using WPFMessageBoxButton = ProFit.Controls.CustomMessageCore.WPFMessageBoxButton;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess;

internal class DeviceUpdateSecondaryDisconnectedMessageHandler : SideAwareMessageHandlerBase
{
    public DeviceUpdateSecondaryDisconnectedMessageHandler(FittingSide fittingSide)
        : base(fittingSide)
    {
    }

    protected override string DialogAutomationName => "DeviceUpdateSecondaryDeviceDisconnectedDialog";

    protected override string DialogTitle => UITranslator.GetString(ProFitStringKeys.DEVICE_DISCONNECTED_TITLE);

    protected override List<WPFMessageBoxButton> GetDialogButtons()
    {
        // Matching sides get only a Close button that returns Cancel. A different shown side gets
        // Yes, which returns OK and is the default, and Cancel.
        if (ShowingForSide == FittingSide)
        {
            return new List<WPFMessageBoxButton>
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

        return new List<WPFMessageBoxButton>
        {
            new()
            {
                ButtonText = UITranslator.GetString(ProFitStringKeys.MESSAGE_BOX_DIALOG_YES),
                ButtonReturnValue = MessageBoxResult.OK,
                ButtonAutomationId = "Button_Ok",
                IsDefault = true
            },
            new()
            {
                ButtonText = UITranslator.GetString(ProFitStringKeys.CANCEL),
                ButtonReturnValue = MessageBoxResult.Cancel,
                ButtonAutomationId = "Button_Cancel"
            }
        };
    }

    protected override string GetDialogText()
    {
        if (ShowingForSide == FittingSide)
        {
            // A single side is named in the pair message. A binaural handler uses the text without
            // a side.
            if (FittingSide != FittingSide.Binaural)
            {
                return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.MESSAGE_DFU_UPDATE_DEVICE_DISCONNECTED_GENERIC_TWO_HA_PAIR), EnumToCatStringMapper.GetCommonSideString(FittingSide, true, SideStringPluralOption.Binaural));
            }

            return UITranslator.GetString(ProFitStringKeys.MESSAGE_DFU_UPDATE_DEVICE_DISCONNECTED_GENERIC_NO_SIDE);
        }

        // The resume message takes two side names: the shown side first and its opposite second.
        return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.MESSAGE_DFU_UPDATE_DEVICE_DISCONNECTED_RESUME), EnumToCatStringMapper.GetCommonSideString(ShowingForSide, true, SideStringPluralOption.Binaural), EnumToCatStringMapper.GetCommonSideString(ShowingForSide.OtherSide(), true, SideStringPluralOption.Binaural));
    }
}
