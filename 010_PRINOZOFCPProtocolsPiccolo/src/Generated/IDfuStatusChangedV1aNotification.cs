/*
 * V1a status-changed notification, with the same fields as the V1a status response, including
 * ParcelWriteInProgress, plus the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDfuStatusChangedV1aNotification
    {
        bool Ready { get; }
        bool RequestInProgress { get; }
        bool ParcelWriteInProgress { get; }
        DfuStatesV1 State { get; }
        DfuErrors Error { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
