/*
 * Reads a slice of a parameter array by context, parameter, start index and element count, all
 * 16-bit. The base response exposes the return code, elements read, bit width and raw response
 * bytes, and it converts to a default, error or success view.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalLpiGetParameterArrayByIdV1BaseResponse
    {
        byte ReturnCode { get; }

        ushort ElementsRead { get; }

        byte BitWidth { get; }

        IReadOnlyList<byte> ResponseBytes { get; }

        /// <summary>
        /// Each To method returns a differently typed view of this same response.
        /// </summary>
        IInternalLpiGetParameterArrayByIdV1DefaultResponse ToDefaultResponse();

        IInternalLpiGetParameterArrayByIdV1ErrorResponse ToErrorResponse();

        IInternalLpiGetParameterArrayByIdV1SuccessResponse ToSuccessResponse();

        IReadOnlyList<byte> GetBytes();
    }

    public interface IInternalLpiGetParameterArrayByIdV1Command : IIsSupportedCommand
    {
        Task<IInternalLpiGetParameterArrayByIdV1BaseResponse> GetParameterArrayByIdAsync(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount);

        IPiccoloCommand<IInternalLpiGetParameterArrayByIdV1BaseResponse> CreateCommand(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount);
    }
}
