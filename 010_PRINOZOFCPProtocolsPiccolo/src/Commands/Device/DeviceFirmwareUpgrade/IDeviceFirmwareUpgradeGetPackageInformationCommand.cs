/*
 * Command contract that reads the firmware upgrade package information from the device and returns
 * it as one DeviceFirmwareUpgradePackageInformation value; it takes no arguments.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetPackageInfoV1a instead.")]
    public interface IDeviceFirmwareUpgradeGetPackageInformationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<DeviceFirmwareUpgradePackageInformation> ReadDeviceFirmwareUpgradePackageInformationAsync();
    }
}
