/*
 * Declares copying groups from a source context to a target context, with an optional list of
 * group ids that defaults to null. The result is a base response carrying a return code and a
 * response byte. That base response converts into an error response holding an LpiErrorCodes
 * value, or into a success response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region command interfaces

    public interface ILpiCopyGroupsByIdV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// groupIds defaults to null in both the awaited call and the factory, so callers may omit
        /// it in either.
        /// </summary>
        Task<ILpiCopyGroupsByIdV1BaseResponse> CopyGroupsByIdAsync(ushort sourceContextId, ushort targetContextId, IReadOnlyList<ushort> groupIds = null);

        IPiccoloCommand<ILpiCopyGroupsByIdV1BaseResponse> CreateCommand(ushort sourceContextId, ushort targetContextId, IReadOnlyList<ushort> groupIds = null);
    }

    #endregion

    #region sub-response interfaces

    public interface ILpiCopyGroupsByIdV1BaseResponse
    {
        /// <summary> The return code. 
        /// </summary>
        byte ReturnCode { get; }
        /// <summary> The response byte. 
        /// </summary>
        byte ResponseByte { get; }

        /// <summary>
        /// Each of the two conversion targets below exposes its own GetBytes, as the base response
        /// does.
        /// </summary>
        ILpiCopyGroupsByIdV1ErrorResponse ToErrorResponse();
        ILpiCopyGroupsByIdV1SuccessResponse ToSuccessResponse();

        IReadOnlyList<byte> GetBytes();
    }

    /// <summary> The LpiCopyGroupsByIdV1ErrorResponse class. 
    /// </summary>
    public interface ILpiCopyGroupsByIdV1ErrorResponse
    {
        /// <summary> The LPI error code. 
        /// </summary>
        LpiErrorCodes ErrorCode { get; }

        IReadOnlyList<byte> GetBytes();
    }

    /// <summary> The success response.
    /// </summary>
    public interface ILpiCopyGroupsByIdV1SuccessResponse
    {
        IReadOnlyList<byte> GetBytes();
    }

    #endregion
}
