/*
 * Stops IMU sleep monitoring, the counterpart of the start command, and returns a device return
 * code.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuStopSleepMonitoringV1Command : IIsSupportedCommand
    {
        Task<DevReturnCodes> StopSleepMonitoringAsync();

        IPiccoloCommand<DevReturnCodes> CreateCommand();
    }
}
