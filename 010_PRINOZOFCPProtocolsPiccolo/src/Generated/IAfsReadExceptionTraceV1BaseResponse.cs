/*
 * Exposes an exception trace reply's version bytes and raw bytes, with conversions to the
 * no-trace, V1, V1a and V1b trace layouts.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadExceptionTraceV1BaseResponse
    {
        byte VersionMajor { get; }
        byte VersionMinor { get; }
        IReadOnlyList<byte> ResponseBytes { get; }
        /// <summary>
        /// Call the conversion that matches the layout the device sent.
        /// </summary>
        IAfsReadExceptionTraceV1NoTraceResponse ToNoTraceResponse();
        IAfsReadExceptionTraceV1TraceV1Response ToTraceV1Response();
        IAfsReadExceptionTraceV1TraceV1aResponse ToTraceV1aResponse();
        IAfsReadExceptionTraceV1TraceV1bResponse ToTraceV1bResponse();
        IReadOnlyList<byte> GetBytes();
    }
}
