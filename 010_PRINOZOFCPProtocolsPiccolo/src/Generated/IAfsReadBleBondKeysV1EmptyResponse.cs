using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleBondKeysV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleBondKeysV1EmptyResponse
    {
        /// <summary>
        /// GetBytes still returns the reply bytes even though no bonds are present.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
