/*
 * Sends an audio no-op request; completion is its only result.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudNoOpV1Command : IIsSupportedCommand
    {
        Task NoOpAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
