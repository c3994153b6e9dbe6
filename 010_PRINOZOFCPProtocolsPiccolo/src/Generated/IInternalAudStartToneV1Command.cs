/*
 * Starts a tone from a 16-bit frequency and a one-byte level; no data comes back.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalAudStartToneV1Command : IIsSupportedCommand
    {
        Task StartToneAsync(ushort frequency, byte level);

        IPiccoloCommand<INullResponse> CreateCommand(ushort frequency, byte level);
    }
}
