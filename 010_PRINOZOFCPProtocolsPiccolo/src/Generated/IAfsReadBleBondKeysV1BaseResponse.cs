/*
 * Declares the raw reply of the ReadBleBondKeysV1 applet: its ResponseBytes plus two conversions,
 * to a bond-key record view or to an empty view, for the caller to choose between.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleBondKeysV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleBondKeysV1BaseResponse
    {
        IReadOnlyList<byte> ResponseBytes { get; }
        IAfsReadBleBondKeysV1BleBondKeysV1Response ToBleBondKeysV1Response();
        IAfsReadBleBondKeysV1EmptyResponse ToEmptyResponse();
        IReadOnlyList<byte> GetBytes();
    }
}
