/*
 * Declares a command that writes a range of one parameter array's elements, starting at
 * elementIndex for elementCount elements. Its reply carries an Error flag and an LpiErrorCodes
 * value. The async method and CreateCommand take an identical argument list in the same order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalLpiSetParameterArrayByIdV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Besides the element range, the call carries a zeroPad flag and the element data as raw
        /// bytes, together with the same Signed, FloatConversion and BitWidth fields that the array
        /// read success response reports.
        /// </summary>
        Task<IInternalLpiSetParameterArrayByIdV1Response> SetParameterArrayByIdAsync(
            UInt16 contextId,
            UInt16 parameterId,
            UInt16 elementIndex,
            UInt16 elementCount,
            bool zeroPad,
            bool signed,
            sbyte floatConversion,
            byte bitWidth,
            IReadOnlyList<byte> values);
        IPiccoloCommand<IInternalLpiSetParameterArrayByIdV1Response> CreateCommand(
            UInt16 contextId,
            UInt16 parameterId,
            UInt16 elementIndex,
            UInt16 elementCount,
            bool zeroPad,
            bool signed,
            sbyte floatConversion,
            byte bitWidth,
            IReadOnlyList<byte> values);
    }

    public interface
        IInternalLpiSetParameterArrayByIdV1Response
    {
        bool Error { get; }
        LpiErrorCodes ErrorCode { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
