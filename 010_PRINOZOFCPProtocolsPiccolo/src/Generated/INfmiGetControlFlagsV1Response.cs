/*
 * The NFMI control flags response: inhibit-wireless, force-reset and force-stay-alive flags, with
 * GetBytes for the raw payload.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiGetControlFlagsV1Response
    {
        bool InhibitWireless { get; }
        bool ForceReset { get; }
        bool ForceStayAlive { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
