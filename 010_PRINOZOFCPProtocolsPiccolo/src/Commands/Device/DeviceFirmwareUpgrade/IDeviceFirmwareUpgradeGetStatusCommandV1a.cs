/*
 * Same shape as the status read without the V1a suffix: one argument-free method returning
 * DeviceFirmwareUpgradeStatus, plus ICanDecodeResponse for that same status type.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetStatusV1a instead.")]
    public interface IDeviceFirmwareUpgradeGetStatusCommandV1a : IHasCommandCode, IHasCapabilityBit, ICanDecodeResponse<DeviceFirmwareUpgradeStatus>
    {
        Task<DeviceFirmwareUpgradeStatus> GetDeviceFirmwareUpgradeStatusAsync();
    }
}
