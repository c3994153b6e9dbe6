using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for read device fitting compatibility command.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetFittingCompatibilityV1 instead.")]
    public interface IReadDeviceFittingCompatibilityInformationCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Gets the device fitting compatibility information from the device as a firmware version.
        /// This information can be a cached value if the fitting compatibility has already been
        /// queried.
        /// </summary>
        /// <param name="forceRead">Flag to determine whether to force a read of the device regardless of
        /// whether it has been previously queried. If this is false and the device has been previously
        /// queried the value from the previous query will be returned.</param>
        /// <returns>
        /// Firmware information instance.
        /// </returns>
        Task<FirmwareConfigurationVersion> GetDeviceFittingCompatibilityInformationAsync(bool forceRead = false);
    }
}
