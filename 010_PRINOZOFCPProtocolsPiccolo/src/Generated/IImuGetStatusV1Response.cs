/*
 * An IMU status response with Ready and StreamReady flags plus the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuGetStatusV1Response
    {
        bool Ready { get; }

        bool StreamReady { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
