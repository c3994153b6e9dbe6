/*
 * Declares a command that restores one group, addressed by context id and group id, with a flags
 * byte and a 32-bit source offset. SaveGroup takes the same fields except the offset.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptRestoreGroupV1Command
    {
        System.Threading.Tasks.Task RestoreGroupAsync(
            byte flags,
            UInt16 contextId,
            UInt16 groupId,
            UInt32 sourceOffset);
        IPiccoloCommand<INullResponse> CreateCommand(
            byte flags,
            UInt16 contextId,
            UInt16 groupId,
            UInt32 sourceOffset);
    }
}
