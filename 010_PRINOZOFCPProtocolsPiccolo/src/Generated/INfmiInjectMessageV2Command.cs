/*
 * Version 2 of message injection takes the end-to-end message in parts, as a header byte list, an
 * E2eCommandIds value and a payload byte list, instead of one prebuilt list. Like V1, it returns
 * no data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiInjectMessageV2Command : IIsSupportedCommand
    {
        Task InjectMessageAsync(bool toNfmi, IReadOnlyList<byte> e2eHeader, E2eCommandIds e2eCmdId, IReadOnlyList<byte> e2ePayload);
        IPiccoloCommand<INullResponse> CreateCommand(bool toNfmi, IReadOnlyList<byte> e2eHeader, E2eCommandIds e2eCmdId, IReadOnlyList<byte> e2ePayload);
        
    }
}
