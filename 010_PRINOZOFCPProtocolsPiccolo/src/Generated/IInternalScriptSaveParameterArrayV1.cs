/*
 * Declares a command that saves a range of a parameter array within one context, starting at
 * elementIndex for elementCount elements. Unlike the store and update forms, it carries no element
 * data.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptSaveParameterArrayV1Command
    {
        System.Threading.Tasks.Task SaveParameterArrayAsync(
            UInt16 contextId,
            UInt16 parameterId,
            UInt16 elementIndex,
            UInt16 elementCount);
        IPiccoloCommand<INullResponse> CreateCommand(
            UInt16 contextId,
            UInt16 parameterId,
            UInt16 elementIndex,
            UInt16 elementCount);
    }
}
