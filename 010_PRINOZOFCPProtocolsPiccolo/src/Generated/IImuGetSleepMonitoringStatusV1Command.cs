/*
 * Reads the IMU sleep-monitoring status into a typed response, either awaited directly or built as
 * a command object.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuGetSleepMonitoringStatusV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task<IImuGetSleepMonitoringStatusV1Response> GetSleepMonitoringStatusAsync();

        IPiccoloCommand<IImuGetSleepMonitoringStatusV1Response> CreateCommand();
    }
}
