/*
 * Declares a command that sets one parameter, identified by context id and parameter id, to a
 * 32-bit value. The signed and floatConversion fields it sends match the fields of the
 * single-value read success response, and its reply carries an Error flag, an LpiErrorCodes value
 * and the raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalLpiSetParameterByIdV1Command : IIsSupportedCommand
    {
        Task<IInternalLpiSetParameterByIdV1Response> SetParameterByIdAsync(
            UInt16 contextId,
            UInt16 parameterId,
            bool signed,
            sbyte floatConversion,
            UInt32 value);
        IPiccoloCommand<IInternalLpiSetParameterByIdV1Response> CreateCommand(
            UInt16 contextId,
            UInt16 parameterId,
            bool signed,
            sbyte floatConversion,
            UInt32 value);
    }

    public interface
        IInternalLpiSetParameterByIdV1Response
    {
        bool Error { get; }
        LpiErrorCodes ErrorCode { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
