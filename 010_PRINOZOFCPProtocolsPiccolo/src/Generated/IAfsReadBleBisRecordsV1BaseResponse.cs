/*
 * Declares the raw reply of the ReadBleBisRecordsV1 applet: its ResponseBytes plus two
 * conversions, one to a record-list view and one to an empty view, for the caller to choose
 * between.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleBisRecordsV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleBisRecordsV1BaseResponse
    {
        IReadOnlyList<byte> ResponseBytes { get; }
        IAfsReadBleBisRecordsV1BleBisRecordsV1Response ToBleBisRecordsV1Response();
        IAfsReadBleBisRecordsV1EmptyResponse ToEmptyResponse();
        IReadOnlyList<byte> GetBytes();
    }
}
