using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Capabilities
{
    /// <summary>
    /// Interface to a container that is capable of using capability bits
    /// to determine if something is supported or not.
    /// </summary>
    public interface ICapabilityConstrainedContainer
    {
        /// <summary>
        /// Gets the commands supported by the container.
        /// </summary>
        /// <returns>A list of supported commands.</returns>
        IReadOnlyList<IHasCapabilityBit> GetSupportedComponents();
    }
}
