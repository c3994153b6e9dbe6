/*
 * Exposes the status flags byte of a debug status-changed notification, plus its raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugStatusChangedV1Notification
    {
        byte Flags { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
