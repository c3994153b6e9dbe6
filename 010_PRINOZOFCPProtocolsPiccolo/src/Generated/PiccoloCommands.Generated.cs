// Generated file
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using FCP.Protocols.Piccolo.Commands;
    using FCP.Protocols.Piccolo.Commands.Implementations;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Builds, sends and parses the I3C register write; the wire frame is cmd 0x10, subcmd 0x29, a
    /// length byte, a flags byte, one subsystem byte, one device byte, a big-endian 16-bit register
    /// address, then the data bytes.
    /// </summary>
    internal class SysWriteI3cV1Command : ISysWriteI3cV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The command is available only when the capability set handed to the constructor contains
        /// this index.
        /// </summary>
        public const Int32 CapabilityBitIndex = 0x44;

        /// <summary>
        /// Not set in the constructor, so it keeps its default false, and commands from this class
        /// are built without requiring the programming lock.
        /// </summary>
        private readonly Boolean _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Computed once in the constructor from the capability set; every CreateCommand call
        /// checks it first and throws when it is false.
        /// </summary>
        public Boolean IsSupported { get; }

        /// <summary>
        /// Cast to PiccoloServiceType when the command object is built; CmdId and SubcmdId are the
        /// first two bytes that FromBytes checks.
        /// </summary>
        public static Byte ServiceId { get; } = 0x02;

        public static Byte CmdId { get; } = 0x10;

        public static Byte SubcmdId { get; } = 0x29;

        public SysWriteI3cV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// CreateCommand runs before the log line, so an unsupported command or null data throws
        /// before anything is logged or handed to the processor.
        /// </summary>
        public Task<SysI3cReturnCodes> WriteI3cAsync(Boolean registerAddress16Bits, I3cSubsystems subsystem, I3cDeviceIdentifiers device, UInt16 registerAddress, IReadOnlyList<Byte> data)
        {
            var command = this.CreateCommand(registerAddress16Bits, subsystem, device, registerAddress, data);

            this._logger?.Debug($"Executing SysWriteI3cV1(registerAddress16Bits: {registerAddress16Bits}, subsystem: I3cSubsystems.{subsystem}, device: I3cDeviceIdentifiers.{device}, registerAddress: {registerAddress}, data: {data.ToHexString(" ")})");

            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Instance wrapper handed to the command object as its decoder, so that decoding logs
        /// through this command's logger.
        /// </summary>
        private SysI3cReturnCodes ResponseDecoder(ArraySegment<Byte> responseFromAid, out ArraySegment<Byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);
        }

        /// <summary>
        /// Bit 0 of the first byte gives the count of following code bytes minus one, and the
        /// second byte, when present, is the return code. Example: response 01 00 AA gives
        /// count-minus-one 1, so two bytes are needed, the return code is 0x00, and AA is left
        /// over.
        /// </summary>
        public static SysI3cReturnCodes DecodeResponseFromAid(ArraySegment<Byte> responseFromAid, out ArraySegment<Byte> remainingBytes, ICategorizedLogger logger = default(ICategorizedLogger))
        {
            if (responseFromAid.Count < 0b1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to SysWriteI3cV1");
            }
            if (responseFromAid.Count < 0b1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for SysWriteI3cV1");
            }

            // Masking with 1 limits the value to 0 or 1, so at most two bytes are consumed as the
            // header plus return code.
            Byte numDataCodesMinusOne = (Byte)((responseFromAid.Array[responseFromAid.Offset + 0b0] >> 0b0) & 0b1);
            if (responseFromAid.Count < numDataCodesMinusOne + 0b1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for SysWriteI3cV1");
            }

            // A one-byte response yields return code 0 cast to SysI3cReturnCodes.
            Byte returnCode = default(Byte);
            if (responseFromAid.Count >= 0x2)
            {
                returnCode = responseFromAid.Array[responseFromAid.Offset + 0x1];
            }

            SysI3cReturnCodes response = (SysI3cReturnCodes)returnCode;

            logger?.Debug($"Decoded SysWriteI3cV1Response(returnCode: SysI3cReturnCodes.{response})");

            // At least one byte is always consumed. Anything beyond the consumed bytes is passed
            // back as the remainder, and an exact-length response gives the shared empty array.
            remainingBytes = responseFromAid.Count > Math.Max(1, numDataCodesMinusOne + 0b1) ? responseFromAid.Skip(Math.Max(1, numDataCodesMinusOne + 0b1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return response;
        }

        /// <summary>
        /// The support check comes before argument validation, so an unsupported device reports
        /// that error even for bad arguments.
        /// </summary>
        public IPiccoloCommand<SysI3cReturnCodes> CreateCommand(Boolean registerAddress16Bits, I3cSubsystems subsystem, I3cDeviceIdentifiers device, UInt16 registerAddress, IReadOnlyList<Byte> data)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(registerAddress, nameof(registerAddress), UInt16.MinValue, UInt16.MaxValue);
            data.ThrowIfNull(nameof(data));

            this._logger?.Debug($"Creating SysWriteI3cV1(registerAddress16Bits: {registerAddress16Bits}, subsystem: I3cSubsystems.{subsystem}, device: I3cDeviceIdentifiers.{device}, registerAddress: {registerAddress}, data: {data.ToHexString(" ")})");

            // The serialized payload carries cmd and subcmd bytes. The service id travels
            // separately as the service type, and ResponseDecoder turns the reply into a
            // SysI3cReturnCodes.
            return new ExtendedPacketizationPiccoloCommand<SysI3cReturnCodes>((PiccoloServiceType)ServiceId, ToBytes(registerAddress16Bits, subsystem, device, registerAddress, data), this._isProgrammingLockRequired, this.ResponseDecoder);
        }

        /// <summary>
        /// Static and independent of capabilities, so it can be used to build or test frames
        /// without a processor.
        /// </summary>
        public static IReadOnlyList<Byte> ToBytes(Boolean registerAddress16Bits, I3cSubsystems subsystem, I3cDeviceIdentifiers device, UInt16 registerAddress, IReadOnlyList<Byte> data)
        {
            List<Byte> bytes = new List<Byte>();

            bytes.Add(0x10);
            bytes.Add(0x29);
            // The length counts the flags, subsystem, device and two address bytes (5) plus the
            // data. For example, 3 data bytes give a length of 8 and an 11-byte frame. The byte
            // cast keeps only the low eight bits, so more than 250 data bytes wrap the value.
            Byte length = (Byte)(data.Count + 0x5);
            bytes.Add(length);
            // Only bit 0 is used, set when the register address is 16 bits wide. All other flag
            // bits stay zero.
            Byte flags = (Byte)0x0;
            if (registerAddress16Bits)
            {
                flags |= 0b1;
            }
            bytes.Add(flags);
            // Subsystem and device are each written as a single byte, so only the low byte of each
            // enum value reaches the wire.
            bytes.AddRange(((Int32)subsystem).ToBigEndianBytes(0x1));
            bytes.AddRange(((Int32)device).ToBigEndianBytes(0x1));
            bytes.AddRange(registerAddress.ToBigEndianBytes(0x2));
            bytes.AddRange(data);

            return bytes;
        }

        /// <summary>
        /// Reverses ToBytes. The cmd and subcmd bytes must match, or it throws. Fields that lie
        /// beyond the end of a short buffer come back as defaults instead of throwing.
        /// </summary>
        public static (Byte length, Boolean registerAddress16Bits, I3cSubsystems subsystem, I3cDeviceIdentifiers device, UInt16 registerAddress, IReadOnlyList<Byte> data) FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0x0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 0x1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // The whole length byte is read back, matching what ToBytes writes.
            Byte length = bytes.Array[bytes.Offset + 0x2];

            // With fewer than four bytes the flags byte is absent and the flag reads as false.
            Boolean registerAddress16Bits = bytes.Count >= 0x4 && ((bytes.Array[bytes.Offset + 0x3] >> 0b0) & 1) != 0;

            I3cSubsystems subsystem = default(I3cSubsystems);
            if (bytes.Count >= 0x5)
            {
                subsystem = (I3cSubsystems)bytes.Array[bytes.Offset + 0x4];
            }

            I3cDeviceIdentifiers device = default(I3cDeviceIdentifiers);
            if (bytes.Count >= 0x6)
            {
                device = (I3cDeviceIdentifiers)bytes.Array[bytes.Offset + 0x5];
            }

            // The address is read big-endian from offsets 6 and 7 and needs all eight header
            // bytes, otherwise it is 0.
            UInt16 registerAddress = bytes.Count < 0x8 ? UInt16.MinValue : bytes.GetUInt16(0x6, isBigEndian: true);

            // The data starts at offset 8 and its count is the length byte minus 5. For example,
            // length 8 takes three bytes from offsets 8 to 10.
            IReadOnlyList<Byte> data = bytes.Count < 0x8 ? Array.Empty<Byte>() : bytes.Skip(0x8).Take(length - 0x5).ToArray();

            // The frame spans the three cmd/subcmd/length bytes plus length, so bytes after offset
            // length+3 belong to the next frame.
            remainingBytes = bytes.Count > length + 0x3 ? bytes.Skip(length + 0x3) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, registerAddress16Bits, subsystem, device, registerAddress, data);
        }
    }

    /// <summary>
    /// Writes a 16-byte key as a manufacturing-data record: cmd 0x10, subcmd 0x0F, length, the
    /// big-endian id 0x05C2, then the key. The NFMI device id and private key commands below share
    /// these cmd and subcmd bytes and this capability bit, and only the two-byte id tells them
    /// apart.
    /// </summary>
    internal class SysWriteIdentityResolvingKeyV1Command : ISysWriteIdentityResolvingKeyV1Command, IIsSupportedCommand
    {
        public const Int32 CapabilityBitIndex = 0xF;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public Boolean IsSupported { get; }

        /// <summary>
        /// Commands from this class are always built with the programming lock required.
        /// </summary>
        private readonly Boolean _isProgrammingLockRequired = true;

        public SysWriteIdentityResolvingKeyV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// The key bytes are never logged; they appear only as asterisks.
        /// </summary>
        public Task WriteIdentityResolvingKeyAsync(IReadOnlyList<Byte> irk)
        {
            var command = this.CreateCommand(irk);

            this._logger?.Debug("Executing SysWriteIdentityResolvingKeyV1(irk: ***)");

            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(IReadOnlyList<Byte> irk)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            irk.ThrowIfNull(nameof(irk));
            // The key must be exactly 16 bytes. The check runs here and again in ToBytes, so
            // direct callers of the static method are covered too.
            if (irk.Count != 0x10)
            {
                throw new ArgumentOutOfRangeException(nameof(irk), FormattableString.Invariant($"Invalid data length of '{irk.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s)."));
            }

            this._logger?.Debug("Creating SysWriteIdentityResolvingKeyV1(irk: ***)");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(irk), this._isProgrammingLockRequired);
        }

        public static IReadOnlyList<Byte> ToBytes(IReadOnlyList<Byte> irk)
        {
            List<Byte> bytes = new List<Byte>();

            bytes.Add(0x10);
            bytes.Add(0xF);
            // 0x12 is 18: two id bytes plus the 16 key bytes. The header adds three more, so the
            // frame is 21 bytes.
            Byte length = 0x12;
            bytes.Add(length);
            // The constant is written as two big-endian bytes, and FromBytes rejects any frame
            // whose bytes at offsets 3 and 4 differ from it.
            bytes.AddRange(0x5C2.ToBigEndianBytes(0x2));
            if (irk.Count != 0x10)
            {
                throw new ArgumentOutOfRangeException(nameof(irk), FormattableString.Invariant($"Invalid data length of '{irk.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s)."));
            }
            bytes.AddRange(irk);

            return bytes;
        }

        /// <summary>
        /// Validates cmd, subcmd and the id, then returns the key bytes. The id is read without a
        /// length check, so a buffer shorter than five bytes fails in the read helper rather than
        /// with a protocol error.
        /// </summary>
        public static IReadOnlyList<Byte> FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0x0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 0x1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            Byte length = bytes.Array[bytes.Offset + 0x2];

            if (bytes.GetUInt16(0x3, isBigEndian: true) != 0x5C2)
            {
                throw new PiccoloProtocolCommandException("Unexpected id value");
            }

            // The key is taken from offset 5 onwards only when all 21 bytes of a full frame are
            // present; a shorter buffer yields an empty key rather than a partial one.
            IReadOnlyList<Byte> irk = bytes.Count < 0x15 ? Array.Empty<Byte>() : PiccoloProtocolExtensions.TakeRange(bytes, 0x5, 0x15).ToArray();

            // The length byte from the frame, not a fixed size, decides where the remaining bytes
            // start.
            remainingBytes = bytes.Count > length + 0x3 ? bytes.Skip(length + 0x3) : PiccoloProtocolExtensions.EmptyByteArray;

            return irk;
        }

        public static Byte ServiceId { get; } = 0x02;

        public static Byte CmdId { get; } = 0x10;

        public static Byte SubcmdId { get; } = 0xF;

        /// <summary>
        /// The manufacturing-data id this record type stands for, matching the two-byte value
        /// written after the length.
        /// </summary>
        public static DeviceManufacturingDataIds Id { get; } = DeviceManufacturingDataIds.IdentityResolvingKey;
    }

    /// <summary>
    /// Writes a block of bytes to a memory space at a 32-bit address. The frame is cmd 0x10, subcmd
    /// 0x10, a space id byte, a big-endian 16-bit data length, a big-endian 32-bit address, then
    /// the data.
    /// </summary>
    internal class InternalSysWriteMemoryV1Command : IInternalSysWriteMemoryV1Command, IIsSupportedCommand
    {
        public const Int32 CapabilityBitIndex = 0x10;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public Boolean IsSupported { get; }

        /// <summary>
        /// Commands from this class are always built with the programming lock required.
        /// </summary>
        private readonly Boolean _isProgrammingLockRequired = true;

        public InternalSysWriteMemoryV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task WriteMemoryAsync(MemoryTargetIdsV1 spaceId, UInt32 address, IReadOnlyList<Byte> data)
        {
            var command = this.CreateCommand(spaceId, address, data);

            this._logger?.Debug($"Executing SysWriteMemoryV1(spaceId: MemoryTargetIdsV1.{spaceId}, address: {address}, data: {data.ToHexString(" ")})");

            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Any UInt32 address is accepted, and data must not be null; an empty list yields a frame
        /// with length 0.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand(MemoryTargetIdsV1 spaceId, UInt32 address, IReadOnlyList<Byte> data)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(address, nameof(address), UInt32.MinValue, UInt32.MaxValue);
            data.ThrowIfNull(nameof(data));

            this._logger?.Debug($"Creating SysWriteMemoryV1(spaceId: MemoryTargetIdsV1.{spaceId}, address: {address}, data: {data.ToHexString(" ")})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(spaceId, address, data), this._isProgrammingLockRequired);
        }

        /// <summary>
        /// Example: address 0x1000 with data AA BB gives 10 10, the space byte, 00 02, 00 00 10 00,
        /// AA BB, which is 11 bytes in all.
        /// </summary>
        public static IReadOnlyList<Byte> ToBytes(MemoryTargetIdsV1 spaceId, UInt32 address, IReadOnlyList<Byte> data)
        {
            List<Byte> bytes = new List<Byte>();

            // Both header bytes are written from the capability index, whose value 0x10 equals
            // CmdId and SubcmdId, so FromBytes accepts the result.
            bytes.Add((Byte)CapabilityBitIndex);
            bytes.Add((Byte)CapabilityBitIndex);
            bytes.AddRange(((Int32)spaceId).ToBigEndianBytes(0x1));
            // Unlike the other frames, this length counts only the data bytes. The UInt16 cast
            // keeps only the low 16 bits of the count.
            UInt16 length = (UInt16)data.Count;
            bytes.AddRange(length.ToBigEndianBytes(0x2));
            bytes.AddRange(address.ToBigEndianBytes(0x4));
            bytes.AddRange(data);

            return bytes;
        }

        /// <summary>
        /// Reverses ToBytes. The 9-byte header is read at fixed offsets, and then the data is read
        /// according to the length field.
        /// </summary>
        public static (MemoryTargetIdsV1 spaceId, UInt16 length, UInt32 address, IReadOnlyList<Byte> data) FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0x0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 0x1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            Byte spaceId = bytes.Array[bytes.Offset + 0x2];

            // The length and address are read without a count check, so a buffer shorter than nine
            // bytes fails in the read helpers.
            UInt16 length = bytes.GetUInt16(0x3, isBigEndian: true);

            UInt32 address = bytes.GetUInt32(0x5, isBigEndian: true);

            // The data begins at offset 9. When fewer than length bytes follow that offset, the
            // array comes out short or empty, and the check below throws.
            Byte[] data = bytes.Count < 0x5 + length ? Array.Empty<Byte>() : bytes.Skip(0x9).Take(length).ToArray();
            if (data.Length < length)
            {
                throw new ArgumentOutOfRangeException(nameof(data),FormattableString.Invariant($"Bytes count is less than expected array length length."));
            }

            // The remainder begins right after the header and the data actually read, at offset 9
            // plus the data length.
            remainingBytes = bytes.Count > 0x9 + data.Length ? bytes.Skip(0x9 + data.Length) : PiccoloProtocolExtensions.EmptyByteArray;

            return ((MemoryTargetIdsV1)spaceId, length, address, data);
        }

        public static Byte ServiceId { get; } = 0x02;

        public static Byte CmdId { get; } = 0x10;

        public static Byte SubcmdId { get; } = 0x10;
    }

    /// <summary>
    /// Writes an NFMI device id as a manufacturing-data record: cmd 0x10, subcmd 0x0F, length 6,
    /// the big-endian id 0x056A, then the device id as four big-endian bytes.
    /// </summary>
    internal class SysWriteNfmiDeviceIdV1Command : ISysWriteNfmiDeviceIdV1Command, IIsSupportedCommand
    {
        public const Int32 CapabilityBitIndex = 0xF;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public Boolean IsSupported { get; }

        private readonly Boolean _isProgrammingLockRequired = true;

        public SysWriteNfmiDeviceIdV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task WriteNfmiDeviceIdAsync(UInt32 deviceId)
        {
            var command = this.CreateCommand(deviceId);

            this._logger?.Debug($"Executing SysWriteNfmiDeviceIdV1(deviceId: {deviceId})");

            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(UInt32 deviceId)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            // Values above 1048575, which is 0xFFFFF and fits in 20 bits, throw even though four
            // bytes are sent.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(deviceId, nameof(deviceId), UInt32.MinValue, 1048575u);

            this._logger?.Debug($"Creating SysWriteNfmiDeviceIdV1(deviceId: {deviceId})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(deviceId), this._isProgrammingLockRequired);
        }

        /// <summary>
        /// Example: device id 0x12345 gives 10 0F 06 05 6A 00 01 23 45.
        /// </summary>
        public static IReadOnlyList<Byte> ToBytes(UInt32 deviceId)
        {
            List<Byte> bytes = new List<Byte>();

            bytes.Add(0x10);
            bytes.Add(0xF);
            // Six is the two id bytes plus the four device id bytes, so the frame is nine bytes
            // long.
            Byte length = 0x6;
            bytes.Add(length);
            bytes.AddRange(0x56A.ToBigEndianBytes(0x2));
            bytes.AddRange(deviceId.ToBigEndianBytes(0x4));

            return bytes;
        }

        /// <summary>
        /// Checks cmd, subcmd and the id 0x056A before reading the value, so records with other ids
        /// under the same subcmd are rejected.
        /// </summary>
        public static UInt32 FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0x0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 0x1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            Byte length = bytes.Array[bytes.Offset + 0x2];

            if (bytes.GetUInt16(0x3, isBigEndian: true) != 0x56A)
            {
                throw new PiccoloProtocolCommandException("Unexpected id value");
            }

            // The device id needs the full nine-byte frame and reads as 0 when the buffer is
            // shorter.
            UInt32 deviceId = bytes.Count < 0x9 ? UInt32.MinValue : bytes.GetUInt32(0x5, isBigEndian: true);

            remainingBytes = bytes.Count > length + 0x3 ? bytes.Skip(length + 0x3) : PiccoloProtocolExtensions.EmptyByteArray;

            return deviceId;
        }

        public static Byte ServiceId { get; } = 0x02;

        public static Byte CmdId { get; } = 0x10;

        public static Byte SubcmdId { get; } = 0xF;

        public static DeviceManufacturingDataIds Id { get; } = DeviceManufacturingDataIds.NfmiDeviceId;
    }

    /// <summary>
    /// Writes a 16-byte private unique key record, laid out like the identity resolving key record
    /// but with the id 0x05D2. Frames with either id share subcmd 0x0F.
    /// </summary>
    internal class SysWritePiccoloPrivateUniqueKeyV1Command : ISysWritePiccoloPrivateUniqueKeyV1Command, IIsSupportedCommand
    {
        public const Int32 CapabilityBitIndex = 0xF;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public Boolean IsSupported { get; }

        private readonly Boolean _isProgrammingLockRequired = true;

        public SysWritePiccoloPrivateUniqueKeyV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// The key is masked in the log, as it is in CreateCommand.
        /// </summary>
        public Task WritePiccoloPrivateUniqueKeyAsync(IReadOnlyList<Byte> ppuk)
        {
            var command = this.CreateCommand(ppuk);

            this._logger?.Debug("Executing SysWritePiccoloPrivateUniqueKeyV1(ppuk: ***)");

            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(IReadOnlyList<Byte> ppuk)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            ppuk.ThrowIfNull(nameof(ppuk));
            if (ppuk.Count != 0x10)
            {
                throw new ArgumentOutOfRangeException(nameof(ppuk), FormattableString.Invariant($"Invalid data length of '{ppuk.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s)."));
            }

            this._logger?.Debug("Creating SysWritePiccoloPrivateUniqueKeyV1(ppuk: ***)");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(ppuk), this._isProgrammingLockRequired);
        }

        /// <summary>
        /// The 16-byte length check is repeated here so the static serializer cannot emit a record
        /// of the wrong size.
        /// </summary>
        public static IReadOnlyList<Byte> ToBytes(IReadOnlyList<Byte> ppuk)
        {
            List<Byte> bytes = new List<Byte>();

            bytes.Add(0x10);
            bytes.Add(0xF);
            // 0x12 is 18: two id bytes plus 16 key bytes, which gives a 21-byte frame.
            Byte length = 0x12;
            bytes.Add(length);
            bytes.AddRange(0x5D2.ToBigEndianBytes(0x2));
            if (ppuk.Count != 0x10)
            {
                throw new ArgumentOutOfRangeException(nameof(ppuk), FormattableString.Invariant($"Invalid data length of '{ppuk.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s)."));
            }
            bytes.AddRange(ppuk);

            return bytes;
        }

        public static IReadOnlyList<Byte> FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0x0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 0x1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            Byte length = bytes.Array[bytes.Offset + 0x2];

            if (bytes.GetUInt16(0x3, isBigEndian: true) != 0x5D2)
            {
                throw new PiccoloProtocolCommandException("Unexpected id value");
            }

            // The key is read only from a complete 21-byte frame; a shorter buffer returns an
            // empty list.
            IReadOnlyList<Byte> ppuk = bytes.Count < 0x15 ? Array.Empty<Byte>() : PiccoloProtocolExtensions.TakeRange(bytes, 0x5, 0x15).ToArray();

            remainingBytes = bytes.Count > length + 0x3 ? bytes.Skip(length + 0x3) : PiccoloProtocolExtensions.EmptyByteArray;

            return ppuk;
        }

        public static Byte ServiceId { get; } = 0x02;

        public static Byte CmdId { get; } = 0x10;

        public static Byte SubcmdId { get; } = 0xF;

        public static DeviceManufacturingDataIds Id { get; } = DeviceManufacturingDataIds.PiccoloPrivateUniqueKey;
    }
}
