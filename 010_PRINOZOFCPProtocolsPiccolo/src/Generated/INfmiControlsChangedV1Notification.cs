/*
 * The payload of an NFMI controls-changed notification: the same three control flags as the
 * get-control-flags response, plus the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiControlsChangedV1Notification
    {
        bool InhibitWireless { get; }
        bool ForceReset { get; }
        bool ForceStayAlive { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
