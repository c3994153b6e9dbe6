/*
 * Stops the on-demand respiratory-rate request; it takes no arguments and returns one byte.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuStopRespiratoryRateOnDemandRequestV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task<byte> StopRespiratoryRateOnDemandRequestAsync();

        IPiccoloCommand<byte> CreateCommand();
    }
}
