/*
 * The exception trace reply when there is no trace; it exposes only its bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadExceptionTraceV1NoTraceResponse
    {
        IReadOnlyList<byte> GetBytes();
    }
}
