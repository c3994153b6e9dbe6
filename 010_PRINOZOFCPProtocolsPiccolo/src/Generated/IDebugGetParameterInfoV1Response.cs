/*
 * Describes one parameter: its error status, indices, bit layout, element count, uint bounds, and
 * input, output and cacheable flags.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugGetParameterInfoV1Response
    {
        bool Error { get; }
        LpiErrorCodes ErrorCode { get; }
        ushort ContextIndex { get; }
        ushort GroupIndex { get; }
        ushort ParameterIndex { get; }
        byte IntegerBitCount { get; }
        byte SignBitCount { get; }
        /// <summary>
        /// Only this bit count is signed (sbyte), so it can be negative, unlike the byte-typed
        /// integer and sign counts.
        /// </summary>
        sbyte FractionalBitCount { get; }
        ushort ElementCount { get; }
        uint Minimum { get; }
        uint Maximum { get; }
        bool Input { get; }
        bool Output { get; }
        bool Cacheable { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
