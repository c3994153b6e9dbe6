using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1Frame
    {
        /// <summary>
        /// Every frame kind can return its own raw bytes.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
