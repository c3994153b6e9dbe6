/*
 * A command that injects an end-to-end message, given as one byte list together with a toNfmi
 * flag; it returns no data, so CreateCommand is typed to INullResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiInjectMessageV1Command : IIsSupportedCommand
    {
        Task InjectMessageAsync(bool toNfmi, IReadOnlyList<byte> e2eMsg);
        IPiccoloCommand<INullResponse> CreateCommand(bool toNfmi, IReadOnlyList<byte> e2eMsg);
        
    }
}
