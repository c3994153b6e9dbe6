/*
 * Declares a command that saves one group, addressed by context id and group id with a flags byte,
 * and unlike RestoreGroup it takes no source offset.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptSaveGroupV1Command
    {
        System.Threading.Tasks.Task SaveGroupAsync(
            byte flags,
            UInt16 contextId,
            UInt16 groupId);
        IPiccoloCommand<INullResponse> CreateCommand(
            byte flags,
            UInt16 contextId,
            UInt16 groupId);
    }
}
