/*
 * V1 status with ready and request-in-progress flags, the current state, the last error and the
 * raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDfuGetStatusV1Response
    {
        bool Ready { get; }
        bool RequestInProgress { get; }
        DfuStatesV1 State { get; }
        DfuErrors Error { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
