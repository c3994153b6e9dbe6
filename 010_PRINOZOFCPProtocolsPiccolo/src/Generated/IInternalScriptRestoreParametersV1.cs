/*
 * Declares a command that restores parameters within one context from a byte count and a parameter
 * bitstream, returning no data, and the V1a interface has an identical signature.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptRestoreParametersV1Command
    {
        System.Threading.Tasks.Task RestoreParametersAsync(
            UInt16 contextId,
            byte count,
            IReadOnlyList<byte> paramBitstream);
        IPiccoloCommand<INullResponse> CreateCommand(
            UInt16 contextId,
            byte count,
            IReadOnlyList<byte> paramBitstream);
    }
}
