/*
 * Starts IMU sleep monitoring and returns the device return code, either awaited or built as a
 * command.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuStartSleepMonitoringV1Command : IIsSupportedCommand
    {
        Task<DevReturnCodes> StartSleepMonitoringAsync();

        IPiccoloCommand<DevReturnCodes> CreateCommand();
    }
}
