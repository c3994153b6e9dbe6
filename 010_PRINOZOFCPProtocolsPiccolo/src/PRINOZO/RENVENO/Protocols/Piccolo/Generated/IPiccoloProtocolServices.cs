/*
 * Bundles the three protocol services with the capability sets and the protocol Version as
 * read-only properties.
 */
using PRINOZO.FCP.Protocols.Commands;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IPiccoloProtocolServices
    {
        IProgrammingService Programming { get; }
        IRealTimeService RealTime { get; }
        ISupervisorService Supervisor { get; }
        IPiccoloCommandCapabilities Capabilities { get; }
        Version ProtocolVersion { get; }
    }
}
