/*
 * Declares a command that updates parameters from a compressed bitstream and returns no data, and
 * its V1a form takes the same single argument.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptUpdateCompressedParametersV1Command
    {
        System.Threading.Tasks.Task UpdateCompressedParametersAsync(
            IReadOnlyList<byte> paramBitstream);
        IPiccoloCommand<INullResponse> CreateCommand(
            IReadOnlyList<byte> paramBitstream);
    }
}
