using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalRicStopSensorModeRequestV1Command : IIsSupportedCommand
    {
        /// <summary>
        ///     Command to request to stop sensor mode
        ///     The returned byte is the raw result of the request.
        /// </summary>
        /// <returns>Service Id from the AID, indicating where the response from the AID will be cached</returns>
        /// <exception cref="PiccoloProtocolException">On error.</exception>
        Task<byte> StopSensorModeRequestAsync(
            RicSensorTypes sensorType,
            RicSensorModes sensorMode);
        IPiccoloCommand<byte> CreateCommand(
            RicSensorTypes sensorType,
            RicSensorModes sensorMode);
    }
}
