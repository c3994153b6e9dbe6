/*
 * Declares an obsolete async command that reads one scalar parameter, addressed by ushort context
 * and parameter IDs, as a bool, byte, int, double or DateTimeOffset.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetParameterById instead.")]
    public interface IReadParameterByIdCommand : IHasCapabilityBit, IHasCommandCode
    {
        Task<bool> ReadParameterByIdAsBoolAsync(UInt16 contextId, UInt16 parameterId);

        Task<byte> ReadParameterByIdAsByteAsync(UInt16 contextId, UInt16 parameterId);

        Task<int> ReadParameterByIdAsIntAsync(UInt16 contextId, UInt16 parameterId);

        Task<double> ReadParameterByIdAsDoubleAsync(UInt16 contextId, UInt16 parameterId);

        Task<DateTimeOffset> ReadParameterByIdAsDateTimeOffsetAsync(UInt16 contextId, UInt16 parameterId);

        /// <summary>
        /// The Try forms return a ReadBackData flag alongside a nullable value instead of the bare
        /// value, so Value can be null in the returned tuple.
        /// </summary>
        Task<(bool ReadBackData, bool? Value)> TryReadParameterByIdAsBoolAsync(UInt16 contextId, UInt16 parameterId);

        Task<(bool ReadBackData, byte? Value)> TryReadParameterByIdAsByteAsync(UInt16 contextId, UInt16 parameterId);

        Task<(bool ReadBackData, int? Value)> TryReadParameterByIdAsIntAsync(UInt16 contextId, UInt16 parameterId);

        Task<(bool ReadBackData, double? Value)> TryReadParameterByIdAsDoubleAsync(UInt16 contextId, UInt16 parameterId);

        Task<(bool ReadBackData, DateTimeOffset? Value)> TryReadParameterByIdAsDateTimeOffsetAsync(UInt16 contextId, UInt16 parameterId);
    }
}
