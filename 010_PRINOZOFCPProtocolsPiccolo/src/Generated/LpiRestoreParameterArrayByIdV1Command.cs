/*
 * Encodes and sends a request that writes raw value bytes into a parameter array chosen by context
 * and parameter ids, starting at an element index. RestoreParameterArrayByIdAsync calls
 * CreateCommand, which checks support, encodes with ToBytes and binds ResponseDecoder, so the
 * processor's task yields a LpiRestoreParameterArrayByIdV1Response holding an error flag and code.
 * FromBytes parses a request frame back, taking elementCount as the number of value bytes to read
 * after a nine-byte header.
 */
#pragma warning disable 618
#pragma warning disable 1591

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
            
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class LpiRestoreParameterArrayByIdV1Command : ILpiRestoreParameterArrayByIdV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Index looked up in the capability set given to the constructor to fix IsSupported.
        /// </summary>
        public const int CapabilityBitIndex = 23;
        public static byte ServiceId { get; } = (byte)2;
        public static byte CmdId { get; } = 0x57;
        private readonly bool _isProgrammingLockRequired;
        private readonly FCP.Protocols.Piccolo.IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }

        public LpiRestoreParameterArrayByIdV1Command(FCP.Protocols.Piccolo.IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public System.Threading.Tasks.Task<ILpiRestoreParameterArrayByIdV1Response> RestoreParameterArrayByIdAsync(
            ushort contextId,
            ushort parameterId,
            ushort elementIndex,
            ushort elementCount,
            IReadOnlyList<byte> values)
        {
            // CreateCommand must run first: it rejects a null values list before the log line
            // below calls ToHexString on it, and it throws synchronously when the command is
            // unsupported.
            var command = CreateCommand(contextId, parameterId, elementIndex, elementCount, values);
            _logger?.Debug(FormattableString.Invariant($"Executing LpiRestoreParameterArrayByIdV1(contextId: {contextId}, parameterId: {parameterId}, elementIndex: {elementIndex}, elementCount: {elementCount}, values: {values.ToHexString(" ")})"));
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Instance adapter that routes decoding through this instance's logger.
        /// </summary>
        private ILpiRestoreParameterArrayByIdV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        public static ILpiRestoreParameterArrayByIdV1Response DecodeResponseFromAid(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes,
            ICategorizedLogger logger = default)
        {
            // The response constructor parses one status byte and sets remainingBytes to the bytes
            // after it.
            var response = new LpiRestoreParameterArrayByIdV1Response(responseFromAid, out remainingBytes);
            logger?.Debug(FormattableString.Invariant($"Decoded {response}"));
            return response;
        }

        public FCP.Protocols.Piccolo.Commands.IPiccoloCommand<ILpiRestoreParameterArrayByIdV1Response> CreateCommand(
            ushort contextId,
            ushort parameterId,
            ushort elementIndex,
            ushort elementCount,
            IReadOnlyList<byte> values)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(contextId, nameof(contextId), ushort.MinValue, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(parameterId, nameof(parameterId), ushort.MinValue, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(elementIndex, nameof(elementIndex), ushort.MinValue, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(elementCount, nameof(elementCount), ushort.MinValue, ushort.MaxValue);
            // A null list throws here; its length is not compared with elementCount at this point.
            values.ThrowIfNull(nameof(values));

            _logger?.Debug(FormattableString.Invariant($"Creating LpiRestoreParameterArrayByIdV1(contextId: {contextId}, parameterId: {parameterId}, elementIndex: {elementIndex}, elementCount: {elementCount}, values: {values.ToHexString(" ")})"));
            return new FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommand<ILpiRestoreParameterArrayByIdV1Response>(
                    (FCP.Protocols.Piccolo.PiccoloServiceType)ServiceId,
                    ToBytes(contextId, parameterId, elementIndex, elementCount, values),
                    _isProgrammingLockRequired,
                    this.ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, IReadOnlyList<byte> values)
        {
            // Layout is a nine-byte header, the command id followed by four 16-bit fields high
            // byte first, then the values. Example: contextId 1, parameterId 2, elementIndex 0,
            // elementCount 3 and values AA BB CC give [CmdId, 00 01, 00 02, 00 00, 00 03, AA, BB,
            // CC], 12 bytes.
            List<byte> retVal = new List<byte> { CmdId };
            retVal.AddRange(contextId.ToBigEndianBytes(2));
            retVal.AddRange(parameterId.ToBigEndianBytes(2));
            retVal.AddRange(elementIndex.ToBigEndianBytes(2));
            retVal.AddRange(elementCount.ToBigEndianBytes(2));
            // Values are appended in full; nothing here trims or pads them to elementCount.
            retVal.AddRange(values);

            return retVal;
        }

        public static (ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, IReadOnlyList<byte> values) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            // The four header fields are read at offsets 1, 3, 5 and 7, mirroring the order in
            // ToBytes.
            ushort contextId = bytes.GetUInt16(1, true);
            ushort parameterId = bytes.GetUInt16(3, true);
            ushort elementIndex = bytes.GetUInt16(5, true);
            ushort elementCount = bytes.GetUInt16(7, true);
            // elementCount is used directly as a byte count. Example: a count of 3 takes the bytes
            // at offsets 9 to 11.
            byte[] values = bytes.Skip(9).Take(elementCount).ToArray();

            // A short buffer throws rather than returning fewer values: a count of 3 with only two
            // bytes after the header fails here.
            if (values.Length < elementCount)
            {
                throw new ArgumentOutOfRangeException(nameof(values), $"Bytes count is less than expected array length {nameof(elementCount)}.");
            }
            
            // The tail starts after the header and the values. Example: a 14-byte input with a
            // count of 3 consumes 12 bytes and returns two; an input of exactly 12 returns the
            // shared empty segment.
            remainingBytes = bytes.Count > 9 + values.Length
                ? bytes.Skip(9 + values.Length)
                : PiccoloProtocolExtensions.EmptyByteArray; // Consumed all of the data

            return (
                contextId,
parameterId,
elementIndex,
elementCount,
                values
            );
        }


    } // internal class LpiRestoreParameterArrayByIdV1Command
}
