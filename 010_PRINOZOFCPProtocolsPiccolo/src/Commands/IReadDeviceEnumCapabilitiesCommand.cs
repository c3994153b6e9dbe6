using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for command to read device enumeration capabilities.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetEnumCapabilitiesV1 instead.")]
    public interface IReadDeviceEnumCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Reads a collection of supported device enumerations.
        /// </summary>
        /// <param name="enumerationDefinitionId">The enumeration ID to get supported definitions for.</param>
        /// <returns>A set of supported enumeration codes.</returns>
        Task<ISet<int>> ReadDeviceEnumCapabilitiesAsync(
            DeviceQueryableEnumerationDefinitionId enumerationDefinitionId);
    }
}
