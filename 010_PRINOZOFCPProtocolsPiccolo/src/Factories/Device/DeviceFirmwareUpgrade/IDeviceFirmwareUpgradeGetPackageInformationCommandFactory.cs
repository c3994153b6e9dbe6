/*
 * Declares an obsolete factory contract for an argument-free command whose result is
 * DeviceFirmwareUpgradePackageInformation.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetPackageInfoV1a instead.")]
    public interface IDeviceFirmwareUpgradeGetPackageInformationCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<DeviceFirmwareUpgradePackageInformation> CreateCommand();
    }
}
