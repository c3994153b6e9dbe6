using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for inactive firmware version command.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetInactiveFirmwareVersionV1 instead.")]
    public interface IReadDeviceInactiveFirmwareVersionCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Gets the inactive firmware version.
        /// </summary>
        /// <returns>The device firmware version</returns>
        Task<FirmwareVersion> ReadInactiveFirmwareVersionAsync();
    }
}
