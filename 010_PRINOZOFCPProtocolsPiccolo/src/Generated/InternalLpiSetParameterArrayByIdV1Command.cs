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
    /// Implementation for Piccolo command LpiSetParameterArrayByIdV1
    /// This is the command implementation for V1
    /// </summary>
    internal class InternalLpiSetParameterArrayByIdV1Command : IInternalLpiSetParameterArrayByIdV1Command, IIsSupportedCommand
    {
        // Capability index of this command
        public const int CapabilityBitIndex = 18;

        /// <summary>
        /// This is the command id that FromBytes expects as byte 0 of the arguments.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x52;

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
        public InternalLpiSetParameterArrayByIdV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support comes from capability bit 18 of the device's capability set.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Issue the LpiSetParameterArrayByIdV1 command to the target device
        /// </summary>
        /// <param name="contextId">Context Id</param>
        /// <param name="parameterId">Parameter Id</param>
        /// <param name="elementIndex">Element Index</param>
        /// <param name="elementCount">Element Count</param>
        /// <param name="zeroPad">Zero Padded?</param>
        /// <param name="signed">Data Signed?</param>
        /// <param name="floatConversion">Float Conversion</param>
        /// <param name="bitWidth">Bit Width</param>
        /// <param name="values">Array of values to be written</param>
        /// <returns>A task representing the operation</returns>
        public Task<IInternalLpiSetParameterArrayByIdV1Response> SetParameterArrayByIdAsync(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, bool zeroPad, bool signed, sbyte floatConversion, byte bitWidth, IReadOnlyList<byte> values)
        {
            var command = CreateCommand(contextId, parameterId, elementIndex, elementCount, zeroPad, signed, floatConversion, bitWidth, values);

            _logger?.Debug($"Executing LpiSetParameterArrayByIdV1(contextId: {contextId}, parameterId: {parameterId}, elementIndex: {elementIndex}, elementCount: {elementCount}, zeroPad: {zeroPad}, signed: {signed}, floatConversion: {floatConversion}, bitWidth: {bitWidth}, values: {values.ToHexString(" ")})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// The instance logger is bound to the static decoder so that decoded responses are logged
        /// through this command's logger.
        /// </summary>
        private IInternalLpiSetParameterArrayByIdV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Decode command response
        /// </summary>
        /// <param name="responseFromAid">Raw response from AID as a byte array without Piccolo transport header</param>
        /// <param name="remainingBytes">Unparsed remaining bytes after Piccolo packet payload</param>
        /// <param name="logger">Decode logger</param>
        /// <returns>Command response</returns>
        public static IInternalLpiSetParameterArrayByIdV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var result = new InternalLpiSetParameterArrayByIdV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {result}");
            return result;
        }

        /// <summary>
        /// Create the LpiSetParameterArrayByIdV1 command instance
        /// The underlying implementation is an extended packetized command which returns an read packet descriptor as a response to passed command
        /// </summary>
        /// <param name="contextId">Context Id</param>
        /// <param name="parameterId">Parameter Id</param>
        /// <param name="elementIndex">Element Index</param>
        /// <param name="elementCount">Element Count</param>
        /// <param name="zeroPad">Zero Padded?</param>
        /// <param name="signed">Data Signed?</param>
        /// <param name="floatConversion">Float Conversion</param>
        /// <param name="bitWidth">Bit Width</param>
        /// <param name="values">Array of values to be written</param>
        /// <returns>The command instance</returns>
        public IPiccoloCommand<IInternalLpiSetParameterArrayByIdV1Response> CreateCommand(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, bool zeroPad, bool signed, sbyte floatConversion, byte bitWidth, IReadOnlyList<byte> values)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            contextId.ThrowIfOutOfBounds(nameof(contextId), ushort.MinValue, ushort.MaxValue);
            parameterId.ThrowIfOutOfBounds(nameof(parameterId), ushort.MinValue, ushort.MaxValue);
            elementIndex.ThrowIfOutOfBounds(nameof(elementIndex), ushort.MinValue, ushort.MaxValue);
            elementCount.ThrowIfOutOfBounds(nameof(elementCount), ushort.MinValue, ushort.MaxValue);
            // The flags byte has six bits for floatConversion, so the range is -32 to 31. Outside
            // it, the upper bits would be lost when shifted left by 2.
            floatConversion.ThrowIfOutOfBounds(nameof(floatConversion), (sbyte)-32, (sbyte)31);
            bitWidth.ThrowIfOutOfBounds(nameof(bitWidth), byte.MinValue, byte.MaxValue);
            // The values are not checked against elementCount or bitWidth here. They are sent
            // exactly as given.
            values.ThrowIfNull(nameof(values));

            _logger?.Debug($"Creating LpiSetParameterArrayByIdV1(contextId: {contextId}, parameterId: {parameterId}, elementIndex: {elementIndex}, elementCount: {elementCount}, zeroPad: {zeroPad}, signed: {signed}, floatConversion: {floatConversion}, bitWidth: {bitWidth}, values: {values.ToHexString(" ")})");

            // Unlike the context and cookie commands, this one carries a decoder, because the
            // device replies with an error byte.
            return new ExtendedPacketizationPiccoloCommand<IInternalLpiSetParameterArrayByIdV1Response>((PiccoloServiceType)ServiceId, ToBytes(contextId, parameterId, elementIndex, elementCount, zeroPad, signed, floatConversion, bitWidth, values), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Assemle the command argument bytes
        /// </summary>
        /// <param name="contextId">Context Id</param>
        /// <param name="parameterId">Parameter Id</param>
        /// <param name="elementIndex">Element Index</param>
        /// <param name="elementCount">Element Count</param>
        /// <param name="zeroPad">Zero Padded?</param>
        /// <param name="signed">Data Signed?</param>
        /// <param name="floatConversion">Float Conversion</param>
        /// <param name="bitWidth">Bit Width</param>
        /// <param name="values">Array of values to be written</param>
        /// <returns>Command arguments as byte array</returns>
        public static IReadOnlyList<byte> ToBytes(ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, bool zeroPad, bool signed, sbyte floatConversion, byte bitWidth, IReadOnlyList<byte> values)
        {
            var result = new List<byte>();
            result.Add(CmdId);
            result.AddRange(contextId.ToBigEndianBytes(2));
            result.AddRange(parameterId.ToBigEndianBytes(2));
            result.AddRange(elementIndex.ToBigEndianBytes(2));
            result.AddRange(elementCount.ToBigEndianBytes(2));
            // Flags byte: bit 0 is zeroPad, bit 1 is signed, bits 2 to 7 hold floatConversion as
            // two's complement. For zeroPad true, signed false, and -1, the byte is 0xFD.
            byte flags = 0;
            if (zeroPad)
                flags |= 1;

            if (signed)
                flags |= 1 << 1;

            // Shifting a negative value sets the high bits. They stay within bits 2 to 7 only
            // because of the range check above.
            flags |= (byte)(floatConversion << 2);
            result.Add((byte)flags);
            // The layout is: byte 0 the command id, bytes 1 to 8 four big-endian ushorts, byte 9
            // flags, byte 10 bitWidth, then the values from byte 11.
            result.AddRange(bitWidth.ToBigEndianBytes(1));
            result.AddRange(values);
            return result;
        }
        /// <summary>
        /// Parse the command argument bytes
        /// </summary>
        /// <param name="bytes">Command argument bytes to parse</param>
        /// <param name="remainingBytes">Remaining bytes which were not parsed</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the argument is array size mismatch</exception>
        /// <returns>Deserialized command arguments as a tuple</returns>
        public static (ushort contextId, ushort parameterId, ushort elementIndex, ushort elementCount, bool zeroPad, bool signed, sbyte floatConversion, (byte bitWidth, IReadOnlyList<byte> values)) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != 0x52)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            var contextId = bytes.GetUInt16(1);
            var parameterId = bytes.GetUInt16(3);
            var elementIndex = bytes.GetUInt16(5);
            var elementCount = bytes.GetUInt16(7);
            var zeroPad = (bytes.Array[bytes.Offset + 9] & 0x01) != 0;
            var signed = (bytes.Array[bytes.Offset + 9] & 0x02) != 0;
            // Casting to sbyte before the arithmetic shift restores the sign. Flags 0xFD masks to
            // 0xFC, which as sbyte is -4, and -4 >> 2 gives -1.
            var floatConversion = ((sbyte)(((sbyte)(bytes.Array[bytes.Offset + 9] & 0xFC)) >> 2));
            var bitWidth = bytes.Array[bytes.Offset + 10];
            // The number of value bytes read is elementCount minus 2. With elementCount 6, four
            // bytes are taken from offset 11.
            var values = bytes.Skip(11).Take(elementCount - 2).ToArray();
            // A buffer too short for the expected count is rejected here and not returned
            // partially.
            if (values.Length < elementCount - 2)
                throw new ArgumentOutOfRangeException(nameof(values), $"Bytes count is less than expected array length elementCount - 2.");

            // Bytes after the values go back to the caller as unparsed.
            remainingBytes = bytes.Count > 11 + values.Length ? bytes.Skip(11 + values.Length) : PiccoloProtocolExtensions.EmptyByteArray;
            return (contextId, parameterId, elementIndex, elementCount, zeroPad, signed, floatConversion, (bitWidth, values));
        }
    }
}
