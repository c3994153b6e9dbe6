/*
 * Result of an image segment log read: the record count and size, only a minor version, the raw
 * bytes and the decoded frames.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadImageSegmentLogV1BaseResponse
    {
        ushort RecordsRead { get; }
        ushort RecordSize { get; }
        byte Minor { get; }
        IReadOnlyList<byte> ResponseBytes { get; }
        IReadOnlyList<IAfsReadImageSegmentLogV1BaseFrame> Frames { get; }
        string ToString(bool includeFrames);
        IReadOnlyList<byte> GetBytes();
    }
}
