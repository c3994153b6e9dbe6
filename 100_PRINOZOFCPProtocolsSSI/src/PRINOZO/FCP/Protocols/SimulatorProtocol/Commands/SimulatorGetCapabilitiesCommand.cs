/*
 * Capabilities command for the simulator that returns a new, empty set on each call, so every
 * caller gets its own set.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol.Commands
{
    public class SimulatorGetCapabilitiesCommand : IGetCapabilitiesCommand
    {
        public HashSet<Capability> GetCapabilities()
        {
            return new HashSet<Capability>();
        }
    }
}
