/*
 * Builds a parameterless device-status command. The factory also implements ICanDecodeResponse for
 * the same DeviceStatus type that the command yields.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetStatusV1 instead.")]
    public interface IReadDeviceStatusCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit,
        ICanDecodeResponse<DeviceStatus>
    {
        IPiccoloCommand<DeviceStatus> CreateCommand();
    }
}
