/*
 * Declares restoring a range of an array parameter from supplied value bytes, addressed by context
 * id, parameter id, element index and element count. The response reports an Error flag, an
 * LpiErrorCodes value and its bytes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region command interfaces

    public interface ILpiRestoreParameterArrayByIdV1Command : IIsSupportedCommand
    {
        Task<ILpiRestoreParameterArrayByIdV1Response> RestoreParameterArrayByIdAsync(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, IReadOnlyList<byte> values);

        /// <summary>
        /// The factory takes the same five arguments as the awaited call.
        /// </summary>
        IPiccoloCommand<ILpiRestoreParameterArrayByIdV1Response> CreateCommand(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, IReadOnlyList<byte> values);
    }

    #endregion

    #region response interfaces

    public interface ILpiRestoreParameterArrayByIdV1Response
    {
        bool Error { get; }
        LpiErrorCodes ErrorCode { get; }

        IReadOnlyList<byte> GetBytes();
    }

    #endregion
}
