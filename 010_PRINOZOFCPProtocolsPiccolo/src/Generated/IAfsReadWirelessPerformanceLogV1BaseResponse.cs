/*
 * Result of a wireless performance log read: records read, record size, only a major version, raw
 * bytes and decoded frames.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadWirelessPerformanceLogV1BaseResponse
    {
        ushort RecordsRead { get; }
        ushort RecordSize { get; }
        byte Major { get; }
        IReadOnlyList<byte> ResponseBytes { get; }
        IReadOnlyList<IAfsReadWirelessPerformanceLogV1BaseFrame> Frames { get; }
        string ToString(bool includeFrames);
        IReadOnlyList<byte> GetBytes();
    }
}
