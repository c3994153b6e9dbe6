using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for read device exceptional status version 1, this is for legacy.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetExceptionV1 instead.")]
    public interface IReadDeviceExceptionStatusCommandV1 : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Reads the device exception status.
        /// </summary>
        /// <returns>An instance of a device exception status.</returns>
        Task<DeviceExceptionStatus> ReadDeviceExceptionStatusAsync();
    }
}
