/*
 * Holds a ReadDirectoryV1 reply: a 16-bit Count, the raw ResponseBytes and the decoded Frames
 * list. Count is declared apart from Frames, and nothing here ties the two together.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadDirectoryV1 A&F applet.
    /// </summary>
    public interface IAfsReadDirectoryV1BaseResponse
    {
        ushort Count { get; }
        IReadOnlyList<byte> ResponseBytes { get; }
        IReadOnlyList<IAfsReadDirectoryV1BaseFrame> Frames { get; }
        string ToString(bool includeFrames);
        IReadOnlyList<byte> GetBytes();
    }
}
