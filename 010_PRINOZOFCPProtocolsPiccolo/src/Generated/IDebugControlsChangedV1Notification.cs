/*
 * Exposes the inhibit and force bytes of a debug controls-changed notification, plus its raw
 * bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugControlsChangedV1Notification
    {
        byte Inhibit { get; }
        byte Force { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
