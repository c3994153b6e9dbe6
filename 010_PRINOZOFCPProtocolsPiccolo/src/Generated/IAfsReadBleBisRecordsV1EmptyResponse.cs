using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleBisRecordsV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleBisRecordsV1EmptyResponse
    {
        /// <summary>
        /// GetBytes still returns the reply bytes even though no records are present.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
