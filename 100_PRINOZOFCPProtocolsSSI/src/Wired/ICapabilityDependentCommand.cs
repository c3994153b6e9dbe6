using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    /// <summary>
    /// A command that a device offers only when it reports the capabilities the command needs.
    /// </summary>
    public interface ICapabilityDependentCommand
    {
        bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities);
    }
}
