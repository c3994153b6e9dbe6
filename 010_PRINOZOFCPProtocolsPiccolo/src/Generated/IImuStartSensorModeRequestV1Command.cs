/*
 * Starts an IMU sensor mode for a given sensor type and mode; the reply is one raw byte.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuStartSensorModeRequestV1Command : IIsSupportedCommand
    {
        Task<byte> StartSensorModeRequestAsync(ImuSensorTypes sensorType, ImuSensorModes sensorMode);

        IPiccoloCommand<byte> CreateCommand(ImuSensorTypes sensorType, ImuSensorModes sensorMode);
    }
}
