/*
 * Declares a command that saves one context, given a flags byte and a 16-bit context id, and
 * returns no data.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptSaveContextV1Command
    {
        System.Threading.Tasks.Task SaveContextAsync(
            byte flags,
            UInt16 contextId);
        IPiccoloCommand<INullResponse> CreateCommand(
            byte flags,
            UInt16 contextId);
    }
}
