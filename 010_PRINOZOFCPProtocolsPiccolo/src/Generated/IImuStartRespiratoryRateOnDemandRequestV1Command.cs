/*
 * Starts an on-demand respiratory-rate request with a 16-bit sample count; the reply is a single
 * byte.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuStartRespiratoryRateOnDemandRequestV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task<byte> StartRespiratoryRateOnDemandRequestAsync(ushort numberOfSamples);

        IPiccoloCommand<byte> CreateCommand(ushort numberOfSamples);
    }
}
