/*
 * Declares an obsolete factory contract that builds the get-status command. Through
 * ICanDecodeResponse, it also exposes decoding into DeviceFirmwareUpgradeStatus.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetStatusV1 instead.")]
    public interface IDeviceFirmwareUpgradeGetStatusCommandFactory : IHasCommandCode
                                                                   , IHasCapabilityBit
                                                                   , ICanDecodeResponse<DeviceFirmwareUpgradeStatus>
    {
        IPiccoloCommand<DeviceFirmwareUpgradeStatus> CreateCommand();
    }
}
