/*
 * Declares a compressed parameter write for a list of context requests. It takes the data bytes, a
 * per-element bit count map keyed by ElementKey, and a context property provider. It is either
 * awaited directly or built as a command with a null response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.LogicalModel;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiSetCompressedParametersV1aCommand : IIsSupportedCommand
    {
        Task SetCompressedParametersAsync(IList<ProtocolContextRequest> contexts, byte[] data, IDictionary<ElementKey, byte> elementBitCounts, IContextPropertyProvider contextPropertyProvider);

        IPiccoloCommand<INullResponse> CreateCommand(IList<ProtocolContextRequest> contexts, byte[] data, IDictionary<ElementKey, byte> elementBitCounts, IContextPropertyProvider contextPropertyProvider);
    }
}
