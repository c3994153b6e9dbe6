/*
 * Writes bytes to a register of a device on an I2C subsystem and returns a SysI2cReturnCodes value
 * decoded from the reply. WriteI2cAsync builds the command through CreateCommand, which checks the
 * capability and the arguments, and hands it to the command processor. Unlike the manufacturing
 * data writes, this command does not request the programming lock, and it carries a response
 * decoder. When the reply arrives, ResponseDecoder forwards it to the static
 * DecodeResponseFromAid, which reads the return code and splits off any trailing bytes. ToBytes
 * lays out a flag byte, the subsystem, the device address, a two-byte register address and the
 * data. FromBytes parses the same layout back into a tuple.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class SysWriteI2cV1Command : ISysWriteI2cV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// A different capability index from the subcommand-15 writes, so the two groups can be
        /// supported independently.
        /// </summary>
        public const int CapabilityBitIndex = 66;
        /// <summary>
        /// Commands built here are sent without the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }
        
        public SysWriteI2cV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated once, so the stored flag does not follow later changes to the set.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<SysI2cReturnCodes> WriteI2cAsync(bool registerAddress16Bits, I2cSubsystems subsystem, byte deviceAddress, ushort registerAddress, IReadOnlyList<byte> data)
        {
            var command = CreateCommand(registerAddress16Bits, subsystem, deviceAddress, registerAddress, data);
            _logger?.Debug($"Executing SysWriteI2cV1(registerAddress16Bits: {registerAddress16Bits}, subsystem: I2cSubsystems.{subsystem}, deviceAddress: {deviceAddress}, registerAddress: {registerAddress}, data: {data.ToHexString(" ")})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        /// <summary>
        /// Instance wrapper that lets the command decode with this instance's logger, while the
        /// static method stays usable without an instance.
        /// </summary>
        private SysI2cReturnCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static SysI2cReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 1) throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to SysWriteI2cV1");
            
            if (responseFromAid.Count < 1) throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for SysWriteI2cV1");
            // Only bit 0 of the first reply byte is kept, so byteCount is 0 or 1 and the next
            // check requires 1 or 2 bytes.
            var byteCount = (byte)(responseFromAid.Array[responseFromAid.Offset] & 1);
            if (responseFromAid.Count < byteCount + 1) throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for SysWriteI2cV1");
            
            // In case the response was truncated, ensure we have enough data
            SysI2cReturnCodes returnCode = (SysI2cReturnCodes)(responseFromAid.Count >= 2 ? responseFromAid.Array[responseFromAid.Offset + 1] : 0);

            logger?.Debug($"Decoded SysWriteI2cV1Response(returnCode: SysI2cReturnCodes.{returnCode})");
            
            // At least one byte is always skipped. Example: the reply [0x01, 0x05, 0xAA] gives
            // byteCount 1, a return code cast from 0x05, and remainingBytes [0xAA]. With [0x01,
            // 0x05] the count is not greater than 2, so the empty array is returned.
            remainingBytes = responseFromAid.Count > Math.Max(1, byteCount + 1) ? responseFromAid.Skip(Math.Max(1, byteCount + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return returnCode;
        }
        
        public IPiccoloCommand<SysI2cReturnCodes> CreateCommand(bool registerAddress16Bits, I2cSubsystems subsystem, byte deviceAddress, ushort registerAddress, IReadOnlyList<byte> data)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            // Both address checks cover the full range of their types. The data length is not
            // bounded at all in this method.
            deviceAddress.ThrowIfOutOfBounds(nameof(deviceAddress), 0x00, 0xFF);
            registerAddress.ThrowIfOutOfBounds(nameof(registerAddress), 0x00, 0xFFFF);
            data.ThrowIfNull(nameof(data));
            
            _logger?.Debug($"Creating SysWriteI2cV1(registerAddress16Bits: {registerAddress16Bits}, subsystem: I2cSubsystems.{subsystem}, deviceAddress: {deviceAddress}, registerAddress: {registerAddress}, data: {data.ToHexString(" ")})");
            // Passing ResponseDecoder is what makes the processor's task complete with a
            // SysI2cReturnCodes value instead of no payload.
            return new ExtendedPacketizationPiccoloCommand<SysI2cReturnCodes>((PiccoloServiceType)ServiceId, ToBytes(registerAddress16Bits, subsystem, deviceAddress, registerAddress, data),
                _isProgrammingLockRequired, ResponseDecoder);
        }
        
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 0x27;

        public static IReadOnlyList<byte> ToBytes(bool registerAddress16Bits, I2cSubsystems subsystem, byte deviceAddress, ushort registerAddress, IReadOnlyList<byte> data)
        {
            var bytes = new List<byte>
            {
                CmdId,
                SubcmdId
            };
            
            // Five fixed bytes (flags, subsystem, device address and two register bytes) plus the
            // data. With 2 data bytes this is 7, giving a 10-byte frame. The count is kept in a
            // byte, so it matches the payload only for up to 250 data bytes.
            byte byteCount = (byte)(data.Count + 5);
            bytes.Add(byteCount);
            
            byte __mask = 0;
            // Bit 0 of the flag byte carries registerAddress16Bits and the other bits stay zero.
            // The register address still takes two bytes either way.
            if (registerAddress16Bits) __mask |= 1;
            bytes.Add(__mask);
            
            // The subsystem enum is written as a single byte at position 4.
            bytes.AddRange(((int)subsystem).ToBigEndianBytes(1));
            
            bytes.AddRange(deviceAddress.ToBigEndianBytes(1));
            
            bytes.AddRange(registerAddress.ToBigEndianBytes(2));
            
            bytes.AddRange(data);
            
            return bytes;
        }
        
        public static (byte byteCount, bool registerAddress16Bits, I2cSubsystems subsystem, byte deviceAddress, ushort registerAddress, IReadOnlyList<byte> data) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            var cmdId = bytes.Array[bytes.Offset];
            if (cmdId != CmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            }
            
            var subcmdId = bytes.Array[bytes.Offset + 1];
            if (subcmdId != SubcmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
            }
            
            // The whole count byte is kept, matching the count that ToBytes writes.
            var byteCount = bytes.Array[bytes.Offset + 2];
            
            // Only bit 0 is tested, the same bit ToBytes sets. Each field from here on falls back
            // to false or 0 when the segment ends before it, so a truncated frame decodes without
            // throwing.
            bool registerAddress16Bits = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 1) != 0;
            
            I2cSubsystems subsystem = (I2cSubsystems)(bytes.Count >= 5 ? bytes.Array[bytes.Offset + 4] : 0);
            
            byte deviceAddress = bytes.Count < 6 ? (byte)0 : (byte)(bytes.Array[bytes.Offset + 5] << 0);
            
            // Read with GetUInt16 at position 6, where ToBytes placed the two register address
            // bytes.
            ushort registerAddress = bytes.Count < 8 ? (ushort)0 : bytes.GetUInt16(6);

            // The data length is the count minus the five fixed bytes, so a count of 7 yields the
            // 2 bytes starting at position 8.
            byte[] data = bytes.Count < 8 ? Array.Empty<byte>() : bytes.Skip(8).Take(byteCount - 5).ToArray();
            
            // The frame ends at count + 3, which is 10 in that example, and later bytes are
            // returned as the remainder.
            remainingBytes = bytes.Count > (byteCount + 3) ? bytes.Skip(byteCount + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (byteCount, registerAddress16Bits, subsystem, deviceAddress, registerAddress, data );
        }
    }
}
