using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for command to read device capabilities.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetCapabilitiesV1 instead.")]
    public interface IReadDeviceCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Gets enumerated supported piccolo commands from device.
        /// </summary>
        /// <returns>Supported commands as enumerated list of ints, could be null if not enumerated yet.</returns>
        Task<ISet<int>> ReadSupportedCommandCodesAsync();
    }
}
