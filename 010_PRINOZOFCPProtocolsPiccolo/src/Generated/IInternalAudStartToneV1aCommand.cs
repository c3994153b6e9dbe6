/*
 * The V1a tone variant adds on and off durations to the V1 frequency and level; both are 16-bit
 * and default to zero.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalAudStartToneV1aCommand : IIsSupportedCommand
    {
        Task StartToneAsync(ushort frequency, byte level, ushort onDuration = 0, ushort offDuration = 0);

        IPiccoloCommand<INullResponse> CreateCommand(ushort frequency, byte level, ushort onDuration = 0, ushort offDuration = 0);
    }
}
