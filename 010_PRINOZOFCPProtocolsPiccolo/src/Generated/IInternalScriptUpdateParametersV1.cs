/*
 * Declares a command that updates parameters from a bitstream and returns no data, and
 * StoreParameters takes the same single argument.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptUpdateParametersV1Command
    {
        System.Threading.Tasks.Task UpdateParametersAsync(
            IReadOnlyList<byte> paramBitstream);
        IPiccoloCommand<INullResponse> CreateCommand(
            IReadOnlyList<byte> paramBitstream);
    }
}
