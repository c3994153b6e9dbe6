/*
 * Package info holding a sequence number and a DFU id, both unsigned 32-bit, plus the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDfuGetPackageInfoV1Response
    {
        uint SequenceNumber { get; }
        uint DfuId { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
