/*
 * Declares the V1a form of the parameter-restore command, with the same context id, byte count and
 * bitstream arguments as V1, so only the interface type tells the two apart.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptRestoreParametersV1aCommand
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
