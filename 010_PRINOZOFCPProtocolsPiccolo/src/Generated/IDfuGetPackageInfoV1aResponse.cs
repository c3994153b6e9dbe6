/*
 * Package info as in V1, plus a 16-bit count of control parcels, so at most 65535, and the raw
 * bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDfuGetPackageInfoV1aResponse
    {
        uint SequenceNumber { get; }
        uint DfuId { get; }
        ushort ControlParcelCount { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
