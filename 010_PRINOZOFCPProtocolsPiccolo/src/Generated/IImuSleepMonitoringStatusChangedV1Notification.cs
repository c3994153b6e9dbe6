/*
 * Carries the same two state flags as the sleep-monitoring status response, without its return
 * code.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuSleepMonitoringStatusChangedV1Notification
    {
        bool SleepMonitoringOn { get; }

        bool OffDueToActivity { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
