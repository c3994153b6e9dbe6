/*
 * Declares a command that restores several groups within one context, given a byte count and a
 * list of IScriptRestoreGroupsV1ScriptCommandFrame entries. It returns no data, and the async and
 * CreateCommand forms share this argument order.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptRestoreGroupsV1Command
    {
        System.Threading.Tasks.Task RestoreGroupsAsync(
            UInt16 contextId,
            byte count,
            IReadOnlyList<IScriptRestoreGroupsV1ScriptCommandFrame> scriptCommandFrame);
        IPiccoloCommand<INullResponse> CreateCommand(
            UInt16 contextId,
            byte count,
            IReadOnlyList<IScriptRestoreGroupsV1ScriptCommandFrame> scriptCommandFrame);
    }
}
