using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands; 
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations; 


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation for Piccolo command LpiSetParameterByIdV1
    /// This is the command implementation for V1
    /// </summary>
    internal class InternalLpiSetParameterByIdV1Command : IInternalLpiSetParameterByIdV1Command, IIsSupportedCommand
    {
        // Capability index of this command
        public const int CapabilityBitIndex = 16;

        /// <summary>
        /// The command id is checked by FromBytes at byte 0.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x50;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public bool IsSupported { get; }

        /// <summary>
        /// Create the implementation
        /// </summary>
        /// <param name="commandProcessor">Reference to command processor</param>
        /// <param name="capabilities">Supported capabilities of target device</param>
        /// <param name="logger">Command logger, null to disable logging</param>
        public InternalLpiSetParameterByIdV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is decided by capability bit 16 and is fixed for the life of this instance.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Issue the LpiSetParameterByIdV1 command to the target device
        /// </summary>
        /// <param name="contextId">Context Id</param>
        /// <param name="parameterId">Parameter Id</param>
        /// <param name="signed">Data Signed?</param>
        /// <param name="floatConversion">Float Conversion</param>
        /// <param name="value">Scalar value (lowest byte zero padded, sign-extended if signed is set)</param>
        /// <returns>A task representing the operation</returns>
        public Task<IInternalLpiSetParameterByIdV1Response> SetParameterByIdAsync(ushort contextId, ushort parameterId, bool signed, sbyte floatConversion, uint value)
        {
            var command = CreateCommand(contextId, parameterId, signed, floatConversion, value);

            _logger?.Debug($"Executing LpiSetParameterByIdV1(contextId: {contextId}, parameterId: {parameterId}, signed: {signed}, floatConversion: {floatConversion}, value: {value})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Decoded replies are logged through this command's logger.
        /// </summary>
        private IInternalLpiSetParameterByIdV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Decode command response
        /// </summary>
        /// <param name="responseFromAid">Raw response from AID as a byte array without Piccolo transport header</param>
        /// <param name="remainingBytes">Unparsed remaining bytes after Piccolo packet payload</param>
        /// <param name="logger">Decode logger</param>
        /// <returns>Command response</returns>
        public static IInternalLpiSetParameterByIdV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var result = new InternalLpiSetParameterByIdV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {result}");
            return result;
        }

        /// <summary>
        /// Create the LpiSetParameterByIdV1 command instance
        /// The underlying implementation is an extended packetized command which returns an read packet descriptor as a response to passed command
        /// </summary>
        /// <param name="contextId">Context Id</param>
        /// <param name="parameterId">Parameter Id</param>
        /// <param name="signed">Data Signed?</param>
        /// <param name="floatConversion">Float Conversion</param>
        /// <param name="value">Scalar value (lowest byte zero padded, sign-extended if signed is set)</param>
        /// <returns>The command instance</returns>
        public IPiccoloCommand<IInternalLpiSetParameterByIdV1Response> CreateCommand(ushort contextId, ushort parameterId, bool signed, sbyte floatConversion, uint value)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            contextId.ThrowIfOutOfBounds(nameof(contextId), ushort.MinValue, ushort.MaxValue);
            parameterId.ThrowIfOutOfBounds(nameof(parameterId), ushort.MinValue, ushort.MaxValue);
            // floatConversion shares the flags byte with the signed bit, so it must fit in six
            // signed bits, from -32 to 31.
            floatConversion.ThrowIfOutOfBounds(nameof(floatConversion), (sbyte)-32, (sbyte)31);
            // The check spans the full uint range, so it never rejects a value.
            value.ThrowIfOutOfBounds(nameof(value), uint.MinValue, uint.MaxValue);

            _logger?.Debug($"Creating LpiSetParameterByIdV1(contextId: {contextId}, parameterId: {parameterId}, signed: {signed}, floatConversion: {floatConversion}, value: {value})");

            return new ExtendedPacketizationPiccoloCommand<IInternalLpiSetParameterByIdV1Response>((PiccoloServiceType)ServiceId, ToBytes(contextId, parameterId, signed, floatConversion, value), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Assemle the command argument bytes
        /// </summary>
        /// <param name="contextId">Context Id</param>
        /// <param name="parameterId">Parameter Id</param>
        /// <param name="signed">Data Signed?</param>
        /// <param name="floatConversion">Float Conversion</param>
        /// <param name="value">Scalar value (lowest byte zero padded, sign-extended if signed is set)</param>
        /// <returns>Command arguments as byte array</returns>
        public static IReadOnlyList<byte> ToBytes(ushort contextId, ushort parameterId, bool signed, sbyte floatConversion, uint value)
        {
            var result = new List<byte>();
            result.Add(CmdId);
            result.AddRange(contextId.ToBigEndianBytes(2));
            result.AddRange(parameterId.ToBigEndianBytes(2));
            // Bit 0 is left clear because this command has no zeroPad flag. Only signed (bit 1)
            // and floatConversion (bits 2 to 7) are set.
            byte flags = 0;
            if (signed)
                flags |= 1 << 1;

            flags |= (byte)(floatConversion << 2);
            result.Add((byte)flags);
            // Ten bytes in total: command id, context id, parameter id, flags, then the value as
            // four big-endian bytes.
            result.AddRange(value.ToBigEndianBytes(4));
            return result;
        }
        /// <summary>
        /// Parse the command argument bytes
        /// </summary>
        /// <param name="bytes">Command argument bytes to parse</param>
        /// <param name="remainingBytes">Remaining bytes which were not parsed</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the argument is array size mismatch</exception>
        /// <returns>Deserialized command arguments as a tuple</returns>
        public static (ushort contextId, ushort parameterId, bool signed, sbyte floatConversion, uint value) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // A segment shorter than ten bytes is not checked up front and fails in the later
            // reads.
            if (bytes.Array[bytes.Offset] != 0x50)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            var contextId = bytes.GetUInt16(1);
            var parameterId = bytes.GetUInt16(3);
            var signed = (bytes.Array[bytes.Offset + 5] & 0x02) != 0;
            // The arithmetic shift after the sbyte cast sign-extends, so flags 0x80 decodes to
            // -32.
            var floatConversion = ((sbyte)(((sbyte)(bytes.Array[bytes.Offset + 5] & 0xFC)) >> 2));
            var value = bytes.GetUInt32(6);
            // Trailing bytes after the fixed ten-byte layout are handed back unparsed.
            remainingBytes = bytes.Count > 10 ? bytes.Skip(10) : PiccoloProtocolExtensions.EmptyByteArray;
            return (contextId, parameterId, signed, floatConversion, value);
        }
    }
}
