/*
 * Declares a command that updates a range of parameter array elements with new data and returns no
 * data. StoreParameterArray takes the same eight arguments in the same order.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptUpdateParameterArrayV1Command
    {
        /// <summary>
        /// The element range starts at elementIndex and covers elementCount elements, and the raw
        /// values bytes travel together with the signed, floatConversion and bitWidth fields.
        /// </summary>
        System.Threading.Tasks.Task UpdateParameterArrayAsync(
            UInt16 contextId,
            UInt16 parameterId,
            UInt16 elementIndex,
            UInt16 elementCount,
            bool signed,
            sbyte floatConversion,
            byte bitWidth,
            IReadOnlyList<byte> values);
        IPiccoloCommand<INullResponse> CreateCommand(
            UInt16 contextId,
            UInt16 parameterId,
            UInt16 elementIndex,
            UInt16 elementCount,
            bool signed,
            sbyte floatConversion,
            byte bitWidth,
            IReadOnlyList<byte> values);
    }
}
