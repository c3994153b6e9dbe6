/*
 * Result of a system event log read: records read, record size, major and minor versions, raw
 * bytes and decoded frames.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadSystemEventLogV1BaseResponse
    {
        ushort RecordsRead { get; }
        ushort RecordSize { get; }
        byte Major { get; }
        byte Minor { get; }
        IReadOnlyList<byte> ResponseBytes { get; }
        IReadOnlyList<IAfsReadSystemEventLogV1BaseFrame> Frames { get; }
        string ToString(bool includeFrames);
        IReadOnlyList<byte> GetBytes();
    }
}
