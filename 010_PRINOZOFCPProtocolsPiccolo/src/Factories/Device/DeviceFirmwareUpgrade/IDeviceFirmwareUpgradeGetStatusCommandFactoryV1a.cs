/*
 * Declares the V1a get-status factory with the same members as
 * IDeviceFirmwareUpgradeGetStatusCommandFactory. Because it is a separate interface, an
 * implementation of one does not satisfy a dependency on the other.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetStatusV1a instead.")]
    public interface IDeviceFirmwareUpgradeGetStatusCommandFactoryV1a : IHasCommandCode
                                                                      , IHasCapabilityBit
                                                                      , ICanDecodeResponse<DeviceFirmwareUpgradeStatus>
    {
        IPiccoloCommand<DeviceFirmwareUpgradeStatus> CreateCommand();
    }
}
