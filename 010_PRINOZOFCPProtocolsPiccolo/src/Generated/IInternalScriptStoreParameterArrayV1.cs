/*
 * Declares a command that stores a range of parameter array elements together with their data and
 * returns no data. The UpdateParameterArray command takes exactly the same eight arguments.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptStoreParameterArrayV1Command
    {
        /// <summary>
        /// The signed, floatConversion and bitWidth fields travel with the raw values bytes, and
        /// compared with the Lpi SetParameterArrayById command only zeroPad is absent.
        /// </summary>
        System.Threading.Tasks.Task StoreParameterArrayAsync(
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
