/*
 * Declares the typed result shapes for reading parameters by context id and parameter id, plus the
 * command contract that returns them. The array responses report ElementsRead and BitWidth beside
 * raw Values bytes, and the single-value responses report one uint Value instead. A
 * GetParameterById call yields a base response carrying ReturnCode and the raw ResponseBytes, and
 * from it the caller picks a Default, Error or Success view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalLpiGetParameterArrayByIdV1DefaultResponse
    {
        bool Error { get; }
        bool Signed { get; }
        UInt16 ElementsRead { get; }
        byte BitWidth { get; }
        IReadOnlyList<byte> Values { get; }
        IReadOnlyList<byte> GetBytes();
    }

    public interface IInternalLpiGetParameterArrayByIdV1ErrorResponse
    {
        LpiErrorCodes ErrorCode { get; }
        UInt16 ElementsRead { get; }
        byte BitWidth { get; }
        IReadOnlyList<byte> GetBytes();
    }

    public interface IInternalLpiGetParameterArrayByIdV1SuccessResponse
    {
        bool Signed { get; }
        sbyte FloatConversion { get; }
        UInt16 ElementsRead { get; }
        byte BitWidth { get; }
        IReadOnlyList<byte> Values { get; }
        IReadOnlyList<byte> GetBytes();
    }

    /// <summary>
    /// Holds the raw reply together with three conversions that present the same reply as a
    /// Default, Error or Success view, and each of those views also exposes GetBytes.
    /// </summary>
    public interface
        IInternalLpiGetParameterByIdV1BaseResponse
    {
        byte ReturnCode { get; }

        IReadOnlyList<byte> ResponseBytes { get; }

        IInternalLpiGetParameterByIdV1DefaultResponse ToDefaultResponse();
        IInternalLpiGetParameterByIdV1ErrorResponse ToErrorResponse();
        IInternalLpiGetParameterByIdV1SuccessResponse ToSuccessResponse();
        
        IReadOnlyList<byte> GetBytes();
    }

    public interface
        IInternalLpiGetParameterByIdV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// CreateCommand takes the same two ids and returns an IPiccoloCommand typed to the same
        /// base response, instead of a Task.
        /// </summary>
        Task<IInternalLpiGetParameterByIdV1BaseResponse> GetParameterByIdAsync(
            UInt16 contextId,
            UInt16 parameterId);
        IPiccoloCommand<IInternalLpiGetParameterByIdV1BaseResponse> CreateCommand(
            UInt16 contextId,
            UInt16 parameterId);
    }

    public interface IInternalLpiGetParameterByIdV1DefaultResponse
    {
        byte ReturnCode { get; }
        uint Value { get; }
        IReadOnlyList<byte> GetBytes();
    }

    public interface IInternalLpiGetParameterByIdV1ErrorResponse
    {
        LpiErrorCodes ErrorCode { get; }
        IReadOnlyList<byte> GetBytes();
    }

    public interface IInternalLpiGetParameterByIdV1SuccessResponse
    {
        bool Signed { get; }
        sbyte FloatConversion { get; }
        uint Value { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
