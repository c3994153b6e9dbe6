/*
 * V1 status-changed notification, with the same fields as the V1 status response: ready, request
 * in progress, state, error and raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDfuStatusChangedV1Notification
    {
        bool Ready { get; }
        bool RequestInProgress { get; }
        DfuStatesV1 State { get; }
        DfuErrors Error { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
