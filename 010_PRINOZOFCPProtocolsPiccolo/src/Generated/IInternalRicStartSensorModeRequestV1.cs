/*
 * Declares a command taking a sensor type and a sensor mode and returning a single raw byte,
 * either awaited directly or wrapped by CreateCommand.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalRicStartSensorModeRequestV1Command : IIsSupportedCommand
    {
        Task<byte> StartSensorModeRequestAsync(
            RicSensorTypes sensorType,
            RicSensorModes sensorMode);
        IPiccoloCommand<byte> CreateCommand(
            RicSensorTypes sensorType,
            RicSensorModes sensorMode);
    }
}
