/*
 * Declares the context-save command with 16-bit context indices in place of V1's bytes, keeping a
 * single-byte count and returning no data.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptSaveContextsV2Command
    {
        System.Threading.Tasks.Task SaveContextsAsync(
            byte count,
            IReadOnlyList<UInt16> contextIndices);
        IPiccoloCommand<INullResponse> CreateCommand(
            byte count,
            IReadOnlyList<UInt16> contextIndices);
    }
}
