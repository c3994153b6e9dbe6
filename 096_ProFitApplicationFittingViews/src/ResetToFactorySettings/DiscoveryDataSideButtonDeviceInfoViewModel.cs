/*
 * Turns one hearing aid's discovery data into the side-button device information shape. The
 * marketed product name, the firmware text and the serial number are worked out once in the
 * constructor, so every property is fixed from then on.
 */
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.ResetToFactorySettings;

public class DiscoveryDataSideButtonDeviceInfoViewModel : SideButtonControl.ISideButtonDeviceInformationViewModel
{
    public DiscoveryDataSideButtonDeviceInfoViewModel(IAidDiscoveryData discoveryData)
    {
        DisplayName = NGTranslationUtils.GetMarketedProductName(discoveryData.MarketedHearingAidConfiguration, discoveryData.IsDemoUnit, discoveryData.IsScifAllowed);
        FormattedFirmwareVersion = discoveryData.FirmwareVersion.ToString();
        SerialNumber = discoveryData.SerialNumber;
    }

    public string DisplayName { get; }

    public string FormattedFirmwareVersion { get; }

    public string SerialNumber { get; }

    /// <summary>
    /// This property has no setter and nothing assigns it, so it keeps its default value of false.
    /// </summary>
    public bool ShowSerialNumberAndFirmware { get; }

    public bool IsReport => false;
}
