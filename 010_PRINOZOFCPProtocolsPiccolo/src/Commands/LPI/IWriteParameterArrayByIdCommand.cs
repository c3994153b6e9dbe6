/*
 * Declares an asynchronous command that writes array-valued parameters, each addressed by a
 * context id and a parameter id. There is one method per element type, and each comes in two
 * forms. The plain form returns only a Task. The Try form returns an LpiErrorCode as its result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
    public interface IWriteParameterArrayByIdCommand :
        IHasCommandCode,
        IHasCapabilityBit
    {
        /// <summary>
        /// Array writes begin at elementIndex inside the parameter. Byte, bool and DateTimeOffset
        /// elements take no width argument.
        /// </summary>
        Task WriteParameterByIdAsByteArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, IReadOnlyCollection<byte> elementValues);
        Task WriteParameterByIdAsBoolArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, IReadOnlyCollection<bool> elementValues);
        /// <summary>
        /// For int and uint elements the caller also gives bitsPerElement, the width of each
        /// element.
        /// </summary>
        Task WriteParameterByIdAsIntArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, int bitsPerElement, IReadOnlyCollection<int> elementValues);
        Task WriteParameterByIdAsUIntArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, int bitsPerElement, IReadOnlyCollection<uint> elementValues);
        /// <summary>
        /// Double elements take both fractionalBitsPerElement and bitsPerElement, in that order, so
        /// swapping the two ints still compiles but changes the request.
        /// </summary>
        Task WriteParameterByIdAsDoubleArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, int fractionalBitsPerElement, int bitsPerElement, IReadOnlyCollection<double> elementValues);
        Task WriteParameterByIdAsDateTimeOffsetArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, IReadOnlyCollection<System.DateTimeOffset> elementValues);
        /// <summary>
        /// The string variant has no elementIndex, so it always addresses the whole parameter
        /// rather than a slice of it.
        /// </summary>
        Task WriteParameterByIdAsStringAsync(ushort contextId, ushort parameterId, string parameterValue);


        /// <summary>
        /// Each Try method mirrors the Write method above with the same arguments, and reports the
        /// outcome as an LpiErrorCode.
        /// </summary>
        Task<LpiErrorCode> TryWriteParameterByIdAsByteArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, IReadOnlyCollection<byte> elementValues);
        Task<LpiErrorCode> TryWriteParameterByIdAsBoolArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, IReadOnlyCollection<bool> elementValues);
        Task<LpiErrorCode> TryWriteParameterByIdAsIntArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, int bitsPerElement, IReadOnlyCollection<int> elementValues);
        Task<LpiErrorCode> TryWriteParameterByIdAsUIntArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, int bitsPerElement, IReadOnlyCollection<uint> elementValues);
        Task<LpiErrorCode> TryWriteParameterByIdAsDoubleArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, int fractionalBitsPerElement, int bitsPerElement, IReadOnlyCollection<double> elementValues);
        Task<LpiErrorCode> TryWriteParameterByIdAsDateTimeOffsetArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, IReadOnlyCollection<System.DateTimeOffset> elementValues);
        Task<LpiErrorCode> TryWriteParameterByIdAsStringAsync(ushort contextId, ushort parameterId, string parameterValue);
    }
}
