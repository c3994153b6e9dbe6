using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleBisRecordsV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleBisRecordsV1BleBisRecordsV1Response
    {
        /// <summary>
        /// One frame per broadcast record returned in a single read; the list holds only what fits
        /// in the requested range.
        /// </summary>
        IReadOnlyList<IAfsReadBleBisRecordsV1BleBisRecordsV1Frame> BleBisRecordsV1Frame { get; }
        /// <summary>
        /// When includeFrames is true, the text also renders each record frame.
        /// </summary>
        string ToString(bool includeFrames);
        IReadOnlyList<byte> GetBytes();
    }
}
