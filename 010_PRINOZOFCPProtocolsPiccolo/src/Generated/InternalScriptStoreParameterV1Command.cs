/*
 * Builds, sends and parses the command that stores one script parameter value, using service ID
 * 0xF0 and cmd ID 0xD0. StoreParameterAsync gets its command from CreateCommand, which
 * range-checks the arguments, packs them with ToBytes and wraps the frame in a command that has no
 * response payload. The injected command processor then runs that command. FromBytes reverses
 * ToBytes over the same 10-byte layout and hands back any bytes that follow.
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
    internal class InternalScriptStoreParameterV1Command : IInternalScriptStoreParameterV1Command
    {
        private readonly bool _isProgrammingLockRequired = false;
        /// <summary>
        /// The logger may be null; each log call uses ?. so logging is then skipped.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;        private readonly ICategorizedLogger _logger;

        public InternalScriptStoreParameterV1Command (IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        /// <summary>
        /// The ScriptStoreParameterV1 command to be invoked by InternalPiccoloProtocol.
        /// </summary>
        public Task StoreParameterAsync (ushort contextId, ushort parameterId, bool signed, sbyte floatConversion, uint value)
        {
            // CreateCommand runs before the log line, so an out-of-range argument throws before
            // anything is logged or sent.
            var command = CreateCommand (contextId, parameterId, signed, floatConversion, value);

            _logger?.Debug ($"Executing ScriptStoreParameterV1(contextId: {contextId}, parameterId: {parameterId}, signed: {signed}, floatConversion: {floatConversion}, value: {value})");

            // The processor's task is returned as is, so its completion and any exception reach
            // the caller unchanged.
            return _commandProcessor.ExecuteCommandAsync (command);
        }

        /// <summary>
        /// Creates the CommandText ScriptStoreParameterV1 commands.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand (ushort contextId, ushort parameterId, bool signed, sbyte floatConversion, uint value)
        {
            contextId.ThrowIfOutOfBounds(nameof(contextId), (ushort)0x0, (ushort)0xFFFF);
            parameterId.ThrowIfOutOfBounds(nameof(parameterId), (ushort)0x0, (ushort)0xFFFF);
            // Six bits of the attribute byte hold floatConversion, which is why only -32 to 31
            // passes.
            floatConversion.ThrowIfOutOfBounds(nameof(floatConversion), (sbyte)-32, (sbyte)31);
            value.ThrowIfOutOfBounds(nameof(value), 0x0000_0000, 0xFFFF_FFFF);

            _logger?.Debug ($"Creating ScriptStoreParameterV1(contextId: {contextId}, parameterId: {parameterId}, signed: {signed}, floatConversion: {floatConversion}, value: {value})");

            // The programming-lock flag passed here is false for this command.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse ((PiccoloServiceType)ServiceId,
                ToBytes (contextId, parameterId, signed, floatConversion, value),
                _isProgrammingLockRequired);
        }

        /// <summary>
        /// Converts the method arguments into the corresponding bytes for the command.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes (ushort contextId, ushort parameterId, bool signed, sbyte floatConversion, uint value)
        {
            // Frame layout: byte 0 cmd ID, bytes 1-2 contextId, 3-4 parameterId, 5 attributes, 6-9
            // value; multi-byte fields are big-endian.
            var bytes = new List<byte> { CmdId };

            bytes.AddRange (contextId.ToBigEndianBytes (2));

            bytes.AddRange (parameterId.ToBigEndianBytes (2));
            // Bit 1 holds the signed flag, bits 2-7 hold floatConversion, and bit 0 stays zero.
            byte AttributesByte = 0;
            if (signed)
            {
                AttributesByte |= 0x02;
            }
            // The sbyte widens to int, so << 8 then >> 6 equals << 2 with the sign kept; 3 gives
            // 0x0C (0x0E with signed), and -1 gives -4, which the byte cast turns into 0xFC.
            AttributesByte |= (byte)(floatConversion << 2 << 6 >> 6);
            bytes.Add (AttributesByte);

            bytes.AddRange (value.ToBigEndianBytes (4));

            return bytes;
        }

        /// <summary>
        /// Parses the Piccolo command response into more accessible values.
        /// </summary>
        public static (ushort contextId, ushort parameterId, bool signed, sbyte floatConversion, uint value) FromBytes (ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException ($"Unexpected cmdId value", null);
            }

            var contextId = bytes.GetUInt16 (1, true);
            var parameterId = bytes.GetUInt16 (3, true);
            var signed = (bytes.Array[bytes.Offset + 5] & 0x02) != 0;
            // Masking with 0xFC drops the flag bits, the sbyte cast makes bit 7 the sign, and the
            // arithmetic shift restores the value: 0xFE gives 0xFC, then -4, then -1.
            var floatConversion = (sbyte)((sbyte)(bytes.Array[bytes.Offset + 5] & 0xFC) >> 2);
            var value = bytes.GetUInt32 (6, true);

            // Bytes past the 10-byte frame go back to the caller for further parsing; otherwise
            // the shared empty array is returned.
            remainingBytes = bytes.Count > 10 ? bytes.Skip (10) : PiccoloProtocolExtensions.EmptyByteArray;

            return (contextId, parameterId, signed, floatConversion, value);
        }

        /// <summary>
        /// The ScriptStoreParameterV1 command Service ID.
        /// </summary>
        public static byte ServiceId { get; } = 0xF0;

        /// <summary>
        /// The ScriptStoreParameterV1 command Cmd ID.
        /// </summary>
        public static byte CmdId { get; } = 0xD0;
    }
}
