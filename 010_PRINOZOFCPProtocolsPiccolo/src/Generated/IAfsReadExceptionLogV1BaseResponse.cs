/*
 * Holds a ReadExceptionLogV1 reply: RecordsRead, RecordSize, a Major and Minor byte pair, the raw
 * ResponseBytes and the decoded Frames list. RecordsRead and Frames are separate members, so
 * nothing here links their counts.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadExceptionLogV1 A&F applet.
    /// </summary>
    public interface IAfsReadExceptionLogV1BaseResponse
    {
        ushort RecordsRead { get; }
        ushort RecordSize { get; }
        byte Major { get; }
        byte Minor { get; }
        IReadOnlyList<byte> ResponseBytes { get; }
        IReadOnlyList<IAfsReadExceptionLogV1BaseFrame> Frames { get; }
        string ToString(bool includeFrames);
        IReadOnlyList<byte> GetBytes();
    }
}
