/*
 * Declares typed reads of array parameters addressed by a context id and a parameter id. Each
 * element type has three forms: an awaited read, a factory for a read command, and a factory for a
 * try-read command whose result tuple pairs a HasParameter flag with the values. The array reads
 * take an optional starting element index and an optional element count, both defaulting to 0.
 * Strings are read whole, with no range arguments.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiGetParameterArrayByIdCommands : IIsSupportedCommand
    {
        /// <summary>
        /// The byte, bool, int, double and DateTimeOffset reads share one signature; only the
        /// element type of the returned array differs.
        /// </summary>
        Task<byte[]> GetParameterByIdAsByteArrayAsync(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        Task<bool[]> GetParameterByIdAsBoolArrayAsync(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        Task<int[]> GetParameterByIdAsIntArrayAsync(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        Task<double[]> GetParameterByIdAsDoubleArrayAsync(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        Task<DateTimeOffset[]> GetParameterByIdAsDateTimeOffsetArrayAsync(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        /// <summary>
        /// The string variant takes no element range, unlike the array reads above.
        /// </summary>
        Task<string> GetParameterByIdAsStringAsync(ushort contextId, ushort parameterId);

        /// <summary>
        /// These factories mirror the awaited reads one to one, each returning an IPiccoloCommand
        /// typed to the same result.
        /// </summary>
        IPiccoloCommand<byte[]> CreateReadParameterByIdAsByteArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        IPiccoloCommand<bool[]> CreateReadParameterByIdAsBoolArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        IPiccoloCommand<int[]> CreateReadParameterByIdAsIntArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        IPiccoloCommand<double[]> CreateReadParameterByIdAsDoubleArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        IPiccoloCommand<DateTimeOffset[]> CreateReadParameterByIdAsDateTimeOffsetArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        IPiccoloCommand<string> CreateReadParameterByIdAsStringCommand(ushort contextId, ushort parameterId);

        /// <summary>
        /// Try-read factories return a tuple in which a HasParameter flag travels alongside the
        /// values.
        /// </summary>
        IPiccoloCommand<(bool HasParameter, byte[] Values)> CreateTryReadParameterByIdAsByteArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        IPiccoloCommand<(bool HasParameter, bool[] Values)> CreateTryReadParameterByIdAsBoolArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        IPiccoloCommand<(bool HasParameter, int[] Values)> CreateTryReadParameterByIdAsIntArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        IPiccoloCommand<(bool HasParameter, double[] Values)> CreateTryReadParameterByIdAsDoubleArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        IPiccoloCommand<(bool HasParameter, DateTimeOffset[] Values)> CreateTryReadParameterByIdAsDateTimeOffsetArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0);
        /// <summary>
        /// The string try-read has no range arguments, and it names its tuple element Value rather
        /// than Values.
        /// </summary>
        IPiccoloCommand<(bool HasParameter, string Value)> CreateTryReadParameterArrayAsStringCommand(ushort contextId, ushort parameterId);
    }
}
