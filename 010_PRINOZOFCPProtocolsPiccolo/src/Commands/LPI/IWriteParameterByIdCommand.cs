/*
 * Declares an asynchronous command that writes a single parameter value, addressed by a context id
 * and a parameter id. There is one method per value type. Each Write method has a Try twin that
 * returns an LpiErrorCode. Unlike the array command, it has no string variant and takes no bit
 * widths for int or uint.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.")]
    public interface IWriteParameterByIdCommand :
        IHasCommandCode,
        IHasCapabilityBit
    {
        Task WriteParameterByIdAsBoolAsync(ushort contextId, ushort parameterId, bool parameterValue);
        Task WriteParameterByIdAsByteAsync(ushort contextId, ushort parameterId, byte parameterValue);
        Task WriteParameterByIdAsIntAsync(ushort contextId, ushort parameterId, int parameterValue);
        Task WriteParameterByIdAsUIntAsync(ushort contextId, ushort parameterId, uint parameterValue);
        /// <summary>
        /// Double is the only scalar write that needs an extra argument, numberOfFractionalBits,
        /// given before the value.
        /// </summary>
        Task WriteParameterByIdAsDoubleAsync(ushort contextId, ushort parameterId, ushort numberOfFractionalBits, double parameterValue);
        Task WriteParameterByIdAsDateTimeOffsetAsync(ushort contextId, ushort parameterId, System.DateTimeOffset parameterValue);


        /// <summary>
        /// These take the same arguments as the Write methods above, but give back an LpiErrorCode
        /// as the task result.
        /// </summary>
        Task<LpiErrorCode> TryWriteParameterByIdAsBoolAsync(ushort contextId, ushort parameterId, bool parameterValue);
        Task<LpiErrorCode> TryWriteParameterByIdAsByteAsync(ushort contextId, ushort parameterId, byte parameterValue);
        Task<LpiErrorCode> TryWriteParameterByIdAsIntAsync(ushort contextId, ushort parameterId, int parameterValue);
        Task<LpiErrorCode> TryWriteParameterByIdAsUIntAsync(ushort contextId, ushort parameterId, uint parameterValue);
        Task<LpiErrorCode> TryWriteParameterByIdAsDoubleAsync(ushort contextId, ushort parameterId, ushort numberOfFractionalBits, double parameterValue);
        Task<LpiErrorCode> TryWriteParameterByIdAsDateTimeOffsetAsync(ushort contextId, ushort parameterId, System.DateTimeOffset parameterValue);
    }
}
