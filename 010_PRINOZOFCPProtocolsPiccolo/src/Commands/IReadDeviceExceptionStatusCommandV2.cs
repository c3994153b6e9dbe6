using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for read device exceptional status version 2.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetExceptionV2 instead.")]
    public interface IReadDeviceExceptionStatusCommandV2 : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Reads the device exception status.
        /// </summary>
        /// <returns>An instance of a new device exception status.</returns>
        Task<DeviceExceptionStatus> ReadDeviceExceptionStatusAsync();
    }
}
