/*
 * Declares the V1a parameter-save command, whose context id, byte count and parameter-id list
 * match V1 exactly, so only the interface type distinguishes them.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptSaveParametersV1aCommand
    {
        System.Threading.Tasks.Task SaveParametersAsync(
            UInt16 contextId,
            byte count,
            IReadOnlyList<UInt16> parameterIds);
        IPiccoloCommand<INullResponse> CreateCommand(
            UInt16 contextId,
            byte count,
            IReadOnlyList<UInt16> parameterIds);
    }
}
