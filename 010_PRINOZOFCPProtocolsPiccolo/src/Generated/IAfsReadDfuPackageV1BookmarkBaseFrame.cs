using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1BookmarkBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
        uint DfuId { get; }
        /// <summary>
        /// SequenceNumber orders bookmarks within a package.
        /// </summary>
        uint SequenceNumber { get; }
        IReadOnlyList<byte> Data { get; }
        ushort Crc { get; }
    }
}
