/*
 * Describes a context-changed notification: its context id and raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiContextChangedV1Notification
    {
        ushort ContextId { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
