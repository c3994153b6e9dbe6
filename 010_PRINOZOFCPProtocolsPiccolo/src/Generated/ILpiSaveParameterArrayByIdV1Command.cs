/*
 * Declares a save of an array parameter range, addressed by context id, parameter id, element
 * index and element count. The base response it yields can be converted into a default, an error
 * or a success form.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region command interfaces

    public interface ILpiSaveParameterArrayByIdV1Command : IIsSupportedCommand
    {
        Task<ILpiSaveParameterArrayByIdV1BaseResponse> SaveParameterArrayByIdAsync(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount);

        IPiccoloCommand<ILpiSaveParameterArrayByIdV1BaseResponse> CreateCommand(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount);
    }

    #endregion
}
