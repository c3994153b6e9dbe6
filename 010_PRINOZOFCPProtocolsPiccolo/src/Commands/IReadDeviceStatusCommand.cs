using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Read device status command interface.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetStatusV1 instead.")]
    public interface IReadDeviceStatusCommand :
        IHasCommandCode,
        IHasCapabilityBit,
        ICanDecodeResponse<DeviceStatus>
    {
        /// <summary>
        /// Reads the device status.
        /// </summary>
        /// <returns>The device status.</returns>
        Task<DeviceStatus> ReadDeviceStatusAsync();
    }
}
