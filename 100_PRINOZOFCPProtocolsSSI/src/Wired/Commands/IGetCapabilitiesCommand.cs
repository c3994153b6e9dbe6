/*
 * Returns the capabilities as a HashSet, so each Capability appears at most once.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IGetCapabilitiesCommand
    {
        HashSet<Capability> GetCapabilities();
    }
}
