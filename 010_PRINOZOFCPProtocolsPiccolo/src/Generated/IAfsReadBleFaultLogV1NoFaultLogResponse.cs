using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleFaultLogV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleFaultLogV1NoFaultLogResponse
    {
        /// <summary>
        /// The reply holds no fault data, only its raw bytes.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
