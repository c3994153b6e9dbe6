/*
 * Result of a new-battery log read: records read, record size, major and minor version, raw bytes
 * and decoded frames. ToString can include the frames.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadNewBatteryLogV1BaseResponse
    {
        ushort RecordsRead { get; }
        ushort RecordSize { get; }
        byte Major { get; }
        byte Minor { get; }
        IReadOnlyList<byte> ResponseBytes { get; }
        IReadOnlyList<IAfsReadNewBatteryLogV1BaseFrame> Frames { get; }
        string ToString(bool includeFrames);
        IReadOnlyList<byte> GetBytes();
    }
}
