/*
 * Holds a ReadDfuPackageV1 reply as its raw ResponseBytes plus a decoded Frames list, where each
 * frame can be converted through its As... members, and offers a ToString overload that takes an
 * includeFrames flag.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1BaseResponse
    {
        IReadOnlyList<byte> ResponseBytes { get; }
        IReadOnlyList<IAfsReadDfuPackageV1BaseFrame> Frames { get; }
        string ToString(bool includeFrames);
        IReadOnlyList<byte> GetBytes();
    }
}
