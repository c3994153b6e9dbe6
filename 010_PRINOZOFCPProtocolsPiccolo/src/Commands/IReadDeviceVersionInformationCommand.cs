using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for command to read device firmware version.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetVersionInfoV1 instead.")]
    public interface IReadDeviceVersionInformationCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Gets the device version.
        /// </summary>
        /// <returns>An instance of a device version.</returns>
        Task<VersionInformation> GetDeviceVersionAsync();
    }
}
