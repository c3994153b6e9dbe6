/*
 * Builds, sends and decodes the Piccolo I2C register read, which can be used only when the
 * capability set contains bit 65. ReadI2cAsync goes through CreateCommand, which range-checks the
 * arguments. CreateCommand then serializes them with ToBytes into a nine-byte frame for service
 * 0x02 and attaches ResponseDecoder. When the processor receives the reply, the decoder hands it
 * to SysReadI2cV1Response, which parses it and returns any trailing bytes. FromBytes reverses
 * ToBytes for a request frame and also returns the frame's length byte.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class SysReadI2cV1Command : ISysReadI2cV1Command
    {
        public const int CapabilityBitIndex = 65;
        /// <summary>
        /// Never assigned, so it stays false and the commands CreateCommand builds do not require
        /// the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        public SysReadI2cV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Fixed at construction; CreateCommand throws whenever it is false.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Argument errors from CreateCommand, such as a readLength outside 1–21, are thrown by
        /// this call directly rather than through the returned Task.
        /// </summary>
        public System.Threading.Tasks.Task<ISysReadI2cV1Response> ReadI2cAsync(bool registerAddress16Bits, Generated.I2cSubsystems subsystem, byte deviceAddress, ushort registerAddress, byte readLength)
        {
            var command = this.CreateCommand(
                registerAddress16Bits: registerAddress16Bits,
                subsystem: subsystem,
                deviceAddress: deviceAddress,
                registerAddress: registerAddress,
                readLength: readLength);

            _logger?.Debug(
                $"Executing SysReadI2cV1(registerAddress16Bits: {registerAddress16Bits}, subsystem: I2cSubsystems.{subsystem}, deviceAddress: {deviceAddress}, registerAddress: {registerAddress}, readLength: {readLength})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private ISysReadI2cV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static ISysReadI2cV1Response DecodeResponseFromAid(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes,
            ICategorizedLogger logger = null)
        {
            // The constructor parses the reply and sets remainingBytes, so the log line built from
            // its ToString already shows the decoded fields.
            var response = new SysReadI2cV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<ISysReadI2cV1Response> CreateCommand(bool registerAddress16Bits, Generated.I2cSubsystems subsystem, byte deviceAddress, ushort registerAddress, byte readLength)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            // Only readLength has a range narrower than its type; deviceAddress and
            // registerAddress accept every value.
            deviceAddress.ThrowIfOutOfBounds(nameof(deviceAddress), min: 0, max: 255);
            registerAddress.ThrowIfOutOfBounds(nameof(registerAddress), min: 0, max: 65535);
            // A read asks for 1 to 21 bytes; 0, or 22 and above, throws.
            readLength.ThrowIfOutOfBounds(nameof(readLength), min: 1, max: 21);
            _logger?.Debug(
                $"Creating SysReadI2cV1(registerAddress16Bits: {registerAddress16Bits}, subsystem: I2cSubsystems.{subsystem}, deviceAddress: {deviceAddress}, registerAddress: {registerAddress}, readLength: {readLength})");

            return new ExtendedPacketizationPiccoloCommand<ISysReadI2cV1Response>(
                service: (PiccoloServiceType) ServiceId,
                commandBytes: ToBytes(
                    registerAddress16Bits: registerAddress16Bits,
                    subsystem: subsystem,
                    deviceAddress: deviceAddress,
                    registerAddress: registerAddress,
                    readLength: readLength),
                isProgrammingLockRequired: _isProgrammingLockRequired,
                responseDecodingFunc: ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(
            bool registerAddress16Bits,
            I2cSubsystems subsystem,
            byte deviceAddress,
            ushort registerAddress,
            byte readLength)
        {
            // The frame is nine bytes. For example, 16-bit addressing, device 0x50, register
            // 0x0102 and a 4-byte read give 10 26 06 01 ss 50 01 02 04.
            var bytes = new List<byte> {CmdId, SubcmdId};

            // 6 counts the bytes that follow: flags, subsystem, device, two register bytes and
            // readLength. FromBytes adds 3 to this value to find where the frame ends.
            var octet2 = (byte)6;
            bytes.Add(octet2);

            var octet3 = (byte) 0;
            if (registerAddress16Bits)
                octet3 |= 0b_0000_0001;
            bytes.Add(octet3);

            bytes.AddRange(((int) subsystem).ToBigEndianBytes(1));
            bytes.AddRange(deviceAddress.ToBigEndianBytes(1));
            bytes.AddRange(registerAddress.ToBigEndianBytes(2));
            bytes.Add(readLength);
            
            return bytes;
        }

        public static (
            byte length,
            bool registerAddress16Bits,
            I2cSubsystems subsystem,
            byte deviceAddress,
            ushort registerAddress,
            byte readLength) FromBytes(
                ArraySegment<byte> bytes,
                out ArraySegment<byte> remainingBytes)
        {
            // The two header bytes are checked first, so a frame from another command throws.
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

            // Only the low five bits count, so the declared length is between 0 and 31.
            var octet2 = (byte) (bytes.Array[bytes.Offset + 2] & 0b_0001_1111);
            // This field and each one after it fall back to false or 0 when the segment is too
            // short to hold them, so a truncated frame still decodes instead of throwing.
            var octet3 = ((bytes.Count >= 4) && ((bytes.Array[bytes.Offset + 3] & 0b_0000_0001) != 0));
            var octet4 = (I2cSubsystems) (bytes.Count >= 5 ? bytes.Array[bytes.Offset + 4] : 0);
            var octet5 = bytes.Count < 6 ? (byte) 0 : bytes.Array[bytes.Offset + 5];
            var octet6and7 = bytes.Count < 8 ? (ushort) 0 : bytes.GetUInt16(6, isBigEndian: true);
            // Also masked to five bits, which still covers the 1–21 range CreateCommand allows.
            var octet8 = bytes.Count < 9 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 8] & 0b_0001_1111);
            
            // The frame ends at the length value plus 3, which accounts for the two header bytes
            // and the length byte. With the usual 6 the frame is 9 bytes long, and anything beyond
            // it goes back to the caller.
            remainingBytes = bytes.Count > octet2 + 3
                ? bytes.Skip(octet2 + 3)
                : PiccoloProtocolExtensions.EmptyByteArray;
            
            return (
                length: octet2,
                registerAddress16Bits: octet3,
                subsystem: octet4,
                deviceAddress: octet5,
                registerAddress: octet6and7,
                readLength: octet8);
        }

        /// <summary>
        /// The service and command bytes match the memory read; SubcmdId 0x26 is what tells this
        /// frame apart.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 0x26;
    }
}
