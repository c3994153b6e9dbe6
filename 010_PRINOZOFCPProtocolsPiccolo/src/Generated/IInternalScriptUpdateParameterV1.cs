/*
 * Declares a command that updates one parameter, addressed by context id and parameter id, to a
 * 32-bit value with signed and floatConversion fields. StoreParameter takes the same five
 * arguments.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptUpdateParameterV1Command
    {
        System.Threading.Tasks.Task UpdateParameterAsync(
            UInt16 contextId,
            UInt16 parameterId,
            bool signed,
            sbyte floatConversion,
            uint value);
        IPiccoloCommand<INullResponse> CreateCommand(
            UInt16 contextId,
            UInt16 parameterId,
            bool signed,
            sbyte floatConversion,
            uint value);
    }
}
