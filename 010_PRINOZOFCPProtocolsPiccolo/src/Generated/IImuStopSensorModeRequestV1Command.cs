/*
 * Stops an IMU sensor mode, taking the same sensor type and mode as the start request and
 * returning one byte.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuStopSensorModeRequestV1Command : IIsSupportedCommand
    {
        Task<byte> StopSensorModeRequestAsync(ImuSensorTypes sensorType, ImuSensorModes sensorMode);

        IPiccoloCommand<byte> CreateCommand(ImuSensorTypes sensorType, ImuSensorModes sensorMode);
    }
}
