/*
 * A response that decodes three IMU control flags as booleans, alongside its raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuGetControlFlagsV1Response
    {
        bool InhibitAutoSleep { get; }

        bool DisableAutoSleep { get; }

        bool ForceDoubleTapEnable { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
