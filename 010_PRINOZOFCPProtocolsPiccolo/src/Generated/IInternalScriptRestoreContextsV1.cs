/*
 * Declares a command taking a byte count and a list of byte-sized context indices, returning no
 * data, while V2 widens each index to 16 bits.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptRestoreContextsV1Command
    {
        System.Threading.Tasks.Task RestoreContextsAsync(
            byte count,
            IReadOnlyList<byte> contextIndices);
        IPiccoloCommand<INullResponse> CreateCommand(
            byte count,
            IReadOnlyList<byte> contextIndices);
    }
}
