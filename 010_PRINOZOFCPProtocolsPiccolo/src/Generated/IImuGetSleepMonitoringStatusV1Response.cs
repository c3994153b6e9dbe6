/*
 * A sleep-monitoring status response: a device return code, two state flags and the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuGetSleepMonitoringStatusV1Response
    {
        DevReturnCodes ReturnCode { get; }

        bool SleepMonitoringOn { get; }

        bool OffDueToActivity { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
