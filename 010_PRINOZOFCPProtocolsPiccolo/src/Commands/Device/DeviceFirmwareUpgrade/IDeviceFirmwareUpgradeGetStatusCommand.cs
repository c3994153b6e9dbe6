/*
 * Command contract that reads the firmware upgrade status with no arguments; it also takes
 * ICanDecodeResponse of the same status type, tying the read and the decoder to one result type.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetStatusV1 instead.")]
    public interface IDeviceFirmwareUpgradeGetStatusCommand : IHasCommandCode, IHasCapabilityBit, ICanDecodeResponse<DeviceFirmwareUpgradeStatus>
    {
        Task<DeviceFirmwareUpgradeStatus> GetDeviceFirmwareUpgradeStatusAsync();
    }
}
