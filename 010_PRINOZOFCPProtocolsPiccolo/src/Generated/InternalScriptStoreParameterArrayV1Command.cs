/*
 * Sends and decodes ScriptStoreParameterArrayV1, which carries context and parameter IDs, an
 * element index and count, a flags byte, a bit width and raw value bytes under service 240 and
 * command 210. StoreParameterArrayAsync goes through CreateCommand, which range-checks the numeric
 * arguments, rejects null values and logs. It then wraps the ToBytes output for the injected
 * processor. ToBytes writes an 11-byte header whose byte 9 packs the signed flag with a 6-bit
 * floatConversion, followed by the values. FromBytes unpacks the same header and reads a value
 * block sized from elementCount.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalScriptStoreParameterArrayV1Command : IInternalScriptStoreParameterArrayV1Command
    {
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public InternalScriptStoreParameterArrayV1Command(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;

            _logger = logger;
        }

        public Task StoreParameterArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, bool signed, sbyte floatConversion, byte bitWidth, IReadOnlyList<byte> values)
        {
            // Validation happens in CreateCommand before the Executing log, so a rejected argument
            // never reaches the processor.
            var protocolCommand = CreateCommand(contextId, parameterId, elementIndex, elementCount, signed, floatConversion, bitWidth, values);

            _logger?.Debug($"Executing ScriptStoreParameterArrayV1(contextId: {contextId}, parameterId: {parameterId}, elementIndex: {elementIndex}, elementCount: {elementCount}, signed: {signed}, floatConversion: {floatConversion}, bitWidth: {bitWidth}, values: {values.ToHexString(" ")})");

            return _commandProcessor.ExecuteCommandAsync(protocolCommand, CancellationToken.None);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, bool signed, sbyte floatConversion, byte bitWidth, IReadOnlyList<byte> values)
        {
            contextId.ThrowIfOutOfBounds(nameof(contextId), (ushort)0, (ushort)65535);

            parameterId.ThrowIfOutOfBounds(nameof(parameterId), (ushort)0, (ushort)65535);

            elementIndex.ThrowIfOutOfBounds(nameof(elementIndex), (ushort)0, (ushort)65535);

            elementCount.ThrowIfOutOfBounds(nameof(elementCount), (ushort)0, (ushort)65535);

            // floatConversion must fit 6-bit two's complement (−32 to 31), because ToBytes keeps
            // only six bits of it in the flags byte.
            floatConversion.ThrowIfOutOfBounds(nameof(floatConversion), (sbyte)-32, (sbyte)31);

            bitWidth.ThrowIfOutOfBounds(nameof(bitWidth), (byte)0, (byte)255);

            // Only null is checked; the number of value bytes is not compared with elementCount or
            // bitWidth.
            values.ThrowIfNull(nameof(values));

            _logger?.Debug($"Creating ScriptStoreParameterArrayV1(contextId: {contextId}, parameterId: {parameterId}, elementIndex: {elementIndex}, elementCount: {elementCount}, signed: {signed}, floatConversion: {floatConversion}, bitWidth: {bitWidth}, values: {values.ToHexString(" ")})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(contextId, parameterId, elementIndex, elementCount, signed, floatConversion, bitWidth, values), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Header by offset: 0 CmdId, 1–2 contextId, 3–4 parameterId, 5–6 elementIndex, 7–8
        /// elementCount, 9 flags, 10 bitWidth. The value bytes follow from offset 11 with no length
        /// prefix of their own.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, bool signed, sbyte floatConversion, byte bitWidth, IReadOnlyList<byte> values)
        {
            var buffer = new List<byte>
            {
                CmdId
            };

            buffer.AddRange(contextId.ToBigEndianBytes(2));
            buffer.AddRange(parameterId.ToBigEndianBytes(2));
            buffer.AddRange(elementIndex.ToBigEndianBytes(2));
            buffer.AddRange(elementCount.ToBigEndianBytes(2));

            byte flags = 0;

            if (signed)
            {
                // Bit 1 carries signed; bit 0 stays zero because nothing else sets it.
                flags |= (byte)(0b_0000_0010);
            }

            // The shifts run on int: << 8 then >> 6 equals floatConversion * 4, and the byte cast
            // keeps the low eight bits. This places the 6-bit value in bits 2–7 without touching
            // bits 0–1. Examples: −1 becomes −4, which casts to 0xFC; 31 becomes 0x7C; −32 becomes
            // 0x80.
            flags |= (byte)((floatConversion << 2 << 6) >> 6);

            buffer.Add(flags);

            buffer.AddRange(bitWidth.ToBigEndianBytes(1));

            // Values are appended exactly as given; nothing here packs them according to bitWidth.
            buffer.AddRange(values);

            return buffer;
        }

        public static (ushort ContextId, ushort ParameterId, ushort ElementIndex, ushort ElementCount, bool Signed, sbyte FloatConversion, byte BitWidth, IReadOnlyList<byte> Values) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            ushort contextId = bytes.GetUInt16(1);

            ushort parameterId = bytes.GetUInt16(3);

            ushort elementIndex = bytes.GetUInt16(5);

            ushort elementCount = bytes.GetUInt16(7);

            // Only bit 1 is tested, mirroring ToBytes.
            bool signed = (bytes.Array![bytes.Offset + 9] & 0b_0000_0010) != 0;

            // The mask clears bits 0–1 and the sbyte cast makes bit 7 the sign. The arithmetic
            // shift right by 2 then restores the −32..31 value. Example: 0xFE masks to 0xFC, reads
            // as −4 and shifts to −1; 0x7C gives 31.
            sbyte floatConversion = (sbyte)((sbyte)(bytes.Array![bytes.Offset + 9] & 0b_1111_1100) >> 2);

            byte bitWidth = bytes.Array![bytes.Offset + 10];

            // The value block is taken as elementCount − 2 bytes starting at offset 11; for
            // example, elementCount 6 reads offsets 11–14.
            byte[] values = bytes.Skip(11).Take(elementCount - 2).ToArray();

            // Take returns fewer bytes when the segment ends early, so this check turns a
            // truncated value block into an ArgumentOutOfRangeException.
            if (values.Length < elementCount - 2)
            {
                throw new ArgumentOutOfRangeException(nameof(values), FormattableString.Invariant($"Bytes count is less than expected array length {nameof(elementCount)} - {2}."));
            }

            // Everything after the header and value block is handed back. For example, 11 + 4
            // bytes consumed from a 17-byte segment leaves 2.
            remainingBytes = bytes.Count > 11 + values.Length ? bytes.Skip(11 + values.Length) : PiccoloProtocolExtensions.EmptyByteArray;

            return (contextId, parameterId, elementIndex, elementCount, signed, floatConversion, bitWidth, values);
        }

        public static byte ServiceId { get; } = 240;

        public static byte CmdId { get; } = 210;
    }
}
