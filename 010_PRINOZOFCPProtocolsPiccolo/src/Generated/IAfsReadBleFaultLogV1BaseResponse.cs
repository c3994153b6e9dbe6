/*
 * Wraps the raw ReadBleFaultLogV1 reply and exposes a decoded Version next to four conversions;
 * since Version is the only typed field here, a caller can read it before choosing among the V1,
 * V2, V3 and no-fault-log views.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleFaultLogV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleFaultLogV1BaseResponse
    {
        uint Version { get; }
        IReadOnlyList<byte> ResponseBytes { get; }
        IAfsReadBleFaultLogV1FaultLogV1Response ToFaultLogV1Response();
        IAfsReadBleFaultLogV1FaultLogV2Response ToFaultLogV2Response();
        IAfsReadBleFaultLogV1FaultLogV3Response ToFaultLogV3Response();
        IAfsReadBleFaultLogV1NoFaultLogResponse ToNoFaultLogResponse();
        IReadOnlyList<byte> GetBytes();
    }
}
