/*
 * Declares the V1a compressed-parameter update, which matches V1 in argument and return, so only
 * the interface type tells the two apart.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptUpdateCompressedParametersV1aCommand
    {
        System.Threading.Tasks.Task UpdateCompressedParametersAsync(
            IReadOnlyList<byte> paramBitstream);
        IPiccoloCommand<INullResponse> CreateCommand(
            IReadOnlyList<byte> paramBitstream);
    }
}
