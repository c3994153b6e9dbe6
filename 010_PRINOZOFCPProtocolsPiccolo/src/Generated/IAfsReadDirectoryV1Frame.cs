using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadDirectoryV1 A&F applet.
    /// </summary>
    public interface IAfsReadDirectoryV1Frame
    {
        /// <summary>
        /// FileTypeId decides which typed view applies to this entry.
        /// </summary>
        FileTypeIds FileTypeId { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
