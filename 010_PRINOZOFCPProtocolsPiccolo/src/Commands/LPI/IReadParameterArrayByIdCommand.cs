/*
 * Declares an obsolete async command that reads one parameter, addressed by ushort context and
 * parameter IDs, as an array of bytes, bools, ints, doubles or DateTimeOffsets, or as a string.
 * Each read has a Try twin that returns a ReadBackData flag together with the value instead of the
 * value alone.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetParameterArrayById instead.")]
    public interface IReadParameterArrayByIdCommand : IHasCapabilityBit, IHasCommandCode
    {
        /// <summary>
        /// startingElementIndex and elementCount both default to 0. C# copies default values into
        /// each call site, so callers must be recompiled if these defaults change.
        /// </summary>
        Task<byte[]> ReadParameterByIdAsByteArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0);

        Task<bool[]> ReadParameterByIdAsBoolArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0);

        Task<int[]> ReadParameterByIdAsIntArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0);

        Task<double[]> ReadParameterByIdAsDoubleArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0);

        Task<DateTimeOffset[]> ReadParameterByIdAsDateTimeOffsetArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0);

        /// <summary>
        /// The string forms take no element range, unlike the array forms.
        /// </summary>
        Task<string> ReadParameterByIdAsStringAsync(UInt16 contextId, UInt16 parameterId);

        /// <summary>
        /// The Try forms keep the same element range parameters and defaults as the plain reads
        /// above.
        /// </summary>
        Task<(bool ReadBackData, byte[] Value)> TryReadParameterByIdAsByteArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0);

        Task<(bool ReadBackData, bool[] Value)> TryReadParameterByIdAsBoolArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0);

        Task<(bool ReadBackData, int[] Value)> TryReadParameterByIdAsIntArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0);

        Task<(bool ReadBackData, double[] Value)> TryReadParameterByIdAsDoubleArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0);

        Task<(bool ReadBackData, DateTimeOffset[] Value)> TryReadParameterByIdAsDateTimeOffsetArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0);

        Task<(bool ReadBackData, string Value)> TryReadParameterByIdAsStringAsync(UInt16 contextId, UInt16 parameterId);
    }
}
