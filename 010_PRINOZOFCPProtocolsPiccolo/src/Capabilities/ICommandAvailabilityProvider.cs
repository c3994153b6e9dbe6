using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Capabilities
{
    /// <summary>
    /// Per-capability lookup of command codes the device reports as supported; an empty set means
    /// none are available.
    /// </summary>
    public interface ICommandAvailabilityProvider
    {
        /// <summary>
        /// Gets the supported command codes for the specified capability type.
        /// </summary>
        /// <param name="capabilityType">The capability type to get supported command codes for.</param>
        /// <returns>A set of command codes for the specified capability, if the set is empty then nothing is supported.</returns>
        ISet<int> GetSupportedCapabilityCodes(CapabilityType capabilityType);
    }
}
