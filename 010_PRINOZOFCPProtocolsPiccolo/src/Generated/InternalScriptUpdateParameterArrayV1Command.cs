/*
 * Builds, sends and decodes the command that writes a run of elements into a script array
 * parameter, cmd ID 0x52 on service 0xF0. UpdateParameterArrayAsync passes every argument to
 * CreateCommand, which checks ranges and that values is not null. CreateCommand then wraps the
 * ToBytes frame in a command with no response payload for the command processor. The frame is an
 * 11-byte fixed header followed by raw value bytes. FromBytes reads the header back, takes
 * elementCount - 2 value bytes and returns what follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalScriptUpdateParameterArrayV1Command : IInternalScriptUpdateParameterArrayV1Command
    {
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;        private readonly ICategorizedLogger _logger;

        public InternalScriptUpdateParameterArrayV1Command (IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        /// <summary>
        /// The ScriptUpdateParameterArrayV1 command to be invoked by InternalPiccoloProtocol.
        /// </summary>
        public Task UpdateParameterArrayAsync (ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, bool signed, sbyte floatConversion, byte bitWidth, IReadOnlyList<byte> values)
        {
            // Argument checks inside CreateCommand run before the log line, so invalid input
            // throws before anything is logged or sent.
            var command = CreateCommand (contextId, parameterId, elementIndex, elementCount, signed, floatConversion, bitWidth, values);

            _logger?.Debug ($"Executing ScriptUpdateParameterArrayV1(contextId: {contextId}, parameterId: {parameterId}, elementIndex: {elementIndex}, elementCount: {elementCount}, signed: {signed}, floatConversion: {floatConversion}, bitWidth: {bitWidth}, values: {values.ToHexString ()})");

            // The task from the processor is returned directly, passing its completion and any
            // exception to the caller.
            return _commandProcessor.ExecuteCommandAsync (command);
        }

        /// <summary>
        /// Creates the CommandText ScriptUpdateParameterArrayV1 commands.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand (ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, bool signed, sbyte floatConversion, byte bitWidth, IReadOnlyList<byte> values)
        {
            contextId.ThrowIfOutOfBounds(nameof(contextId), (ushort)0x0, (ushort)0xFFFF);
            parameterId.ThrowIfOutOfBounds(nameof(parameterId), (ushort)0x0, (ushort)0xFFFF);
            elementIndex.ThrowIfOutOfBounds(nameof(elementIndex), (ushort)0x0, (ushort)0xFFFF);
            elementCount.ThrowIfOutOfBounds(nameof(elementCount), (ushort)0x0, (ushort)0xFFFF);
            // floatConversion has to fit the six bits it gets in the attribute byte.
            floatConversion.ThrowIfOutOfBounds(nameof(floatConversion), (sbyte)-32, (sbyte)31);
            bitWidth.ThrowIfOutOfBounds(nameof(bitWidth), (byte)0x0, (byte)0xFF);
            // values is checked last, after all range checks.
            values.ThrowIfNull (nameof (values));
            

            _logger?.Debug ($"Creating ScriptUpdateParameterArrayV1(contextId: {contextId}, parameterId: {parameterId}, elementIndex: {elementIndex}, elementCount: {elementCount}, signed: {signed}, floatConversion: {floatConversion}, bitWidth: {bitWidth}, values: {values.ToHexString ()})");

            // This command passes false as the programming-lock flag.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse ((PiccoloServiceType)ServiceId,
                ToBytes (contextId, parameterId, elementIndex, elementCount, signed, floatConversion, bitWidth, values),
                _isProgrammingLockRequired);
        }

        /// <summary>
        /// Converts the method arguments into the corresponding bytes for the command.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes (ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, bool signed, sbyte floatConversion, byte bitWidth, IReadOnlyList<byte> values)
        {
            // Offsets: 0 cmd ID, 1-2 contextId, 3-4 parameterId, 5-6 elementIndex, 7-8
            // elementCount, 9 attributes, 10 bitWidth, 11 onward values; 16-bit fields are
            // big-endian.
            var bytes = new List<byte> { CmdId };

            bytes.AddRange (contextId.ToBigEndianBytes (2));

            bytes.AddRange (parameterId.ToBigEndianBytes (2));

            bytes.AddRange (elementIndex.ToBigEndianBytes (2));

            bytes.AddRange (elementCount.ToBigEndianBytes (2));
            // Attribute byte: bit 1 is the signed flag, bits 2-7 hold floatConversion, and bit 0
            // is zero.
            byte AttributesByte = 0;
            if (signed)
            {
                AttributesByte |= 0x02;
            }
            // After widening to int, << 8 then >> 6 equals << 2 with the sign kept; -32 becomes
            // -8192, then -128, which the byte cast turns into 0x80.
            AttributesByte |= (byte)(floatConversion << 2 << 6 >> 6);
            bytes.Add (AttributesByte);

            // A one-byte big-endian encoding is just bitWidth itself.
            bytes.AddRange (bitWidth.ToBigEndianBytes (1));

            // values carry no length prefix; the end of the frame marks their end.
            bytes.AddRange (values);

            return bytes;
        }

        /// <summary>
        /// Parses the Piccolo command response into more accessible values.
        /// </summary>
        public static (ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, bool signed, sbyte floatConversion, byte bitWidth, IReadOnlyList<byte> lastVariableLengthArg) FromBytes (ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException ($"Unexpected cmdId value", null);
            }

            var contextId = bytes.GetUInt16 (1, true);
            var parameterId = bytes.GetUInt16 (3, true);
            var elementIndex = bytes.GetUInt16 (5, true);
            var elementCount = bytes.GetUInt16 (7, true);
            var signed = (bytes.Array[bytes.Offset + 9] & 0x02) != 0;
            // Decoding reverses the packing: 0x80 masked with 0xFC stays 0x80, which becomes -128
            // as an sbyte and -32 after the arithmetic shift.
            var floatConversion = (sbyte)((sbyte)(bytes.Array[bytes.Offset + 9] & 0xFC) >> 2);
            var bitWidth = bytes.Array[bytes.Offset + 10];
            // The value byte count is elementCount - 2, so elementCount 6 takes the 4 bytes at
            // offsets 11-14.
            var values = bytes.Skip (11).Take (elementCount-2).ToArray();
                // A segment that holds fewer value bytes than expected throws instead of returning
                // a short array.
                if (values.Length < (elementCount-2))
                    throw new ArgumentOutOfRangeException(nameof(values), $"Bytes count is less than expected array length {nameof(elementCount)} - 2.");
           

            // The remainder begins right after the values, at offset 15 in the example above, or
            // is the shared empty array when nothing follows.
            remainingBytes = bytes.Count > (11 + values.Length) ? bytes.Skip ((11 + values.Length)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (contextId, parameterId, elementIndex, elementCount, signed, floatConversion, bitWidth, (values));
        }

        /// <summary>
        /// The ScriptUpdateParameterArrayV1 command Service ID.
        /// </summary>
        public static byte ServiceId { get; } = 0xF0;

        /// <summary>
        /// The ScriptUpdateParameterArrayV1 command Cmd ID.
        /// </summary>
        public static byte CmdId { get; } = 0x52;
    }
}
