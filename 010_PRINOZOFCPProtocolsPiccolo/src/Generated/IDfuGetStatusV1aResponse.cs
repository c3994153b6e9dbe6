/*
 * Status as in V1 plus a ParcelWriteInProgress flag; the V1a status-changed notification carries
 * the same fields.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDfuGetStatusV1aResponse
    {
        bool Ready { get; }
        bool RequestInProgress { get; }
        bool ParcelWriteInProgress { get; }
        DfuStatesV1 State { get; }
        DfuErrors Error { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
