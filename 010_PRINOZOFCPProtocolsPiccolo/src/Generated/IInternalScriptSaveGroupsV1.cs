/*
 * Declares a command that saves several groups of one context, given a byte count and a list of
 * 16-bit group ids, and returns no data.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptSaveGroupsV1Command
    {
        System.Threading.Tasks.Task SaveGroupsAsync(
            UInt16 contextId,
            byte count,
            IReadOnlyList<UInt16> groupIds);
        IPiccoloCommand<INullResponse> CreateCommand(
            UInt16 contextId,
            byte count,
            IReadOnlyList<UInt16> groupIds);
    }
}
