/*
 * Device details for the side button view: name, firmware and serial number, a flag for showing
 * the last two, and a report mode flag.
 */
namespace ProFit.Application.FittingViews.SideButtonControl
{
    public interface ISideButtonDeviceInformationViewModel
    {
        string DisplayName { get; }
        string FormattedFirmwareVersion { get; }
        string SerialNumber { get; }

        bool ShowSerialNumberAndFirmware { get; }

        bool IsReport { get; }
    }
}
