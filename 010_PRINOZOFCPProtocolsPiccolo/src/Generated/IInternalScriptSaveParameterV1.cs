/*
 * Declares a command that saves one parameter, addressed only by context id and parameter id, with
 * no value argument and no returned data.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptSaveParameterV1Command
    {
        System.Threading.Tasks.Task SaveParameterAsync(
            UInt16 contextId,
            UInt16 parameterId);
        IPiccoloCommand<INullResponse> CreateCommand(
            UInt16 contextId,
            UInt16 parameterId);
    }
}
