/*
 * Writes one manufacturing data record, chosen by a DeviceManufacturingDataIds value and carrying
 * 1 to 20 raw bytes. WriteDeviceManufacturingDataAsync builds the command through CreateCommand,
 * which checks the capability and the data length, and then sends it through the command
 * processor. No response payload is decoded. ToBytes lays out the command byte, the subcommand
 * byte, a count byte, the two id bytes and the data. FromBytes reads that layout back into a tuple
 * that also carries the count. The circuit id, front mic amp gain and decimation filter gain
 * writes here send this same frame, each with a fixed id and payload.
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
    internal class SysWriteDeviceManufacturingDataV1Command : ISysWriteDeviceManufacturingDataV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 15;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }
        
        private readonly bool _isProgrammingLockRequired = true;
        
        public SysWriteDeviceManufacturingDataV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated once at construction, so later changes to the set are not seen.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task WriteDeviceManufacturingDataAsync(DeviceManufacturingDataIds id, IReadOnlyList<byte> data)
        {
            var command = CreateCommand(id, data);
            // Reached only after CreateCommand has accepted the data, so the hex dump never sees a
            // null or out-of-range buffer.
            _logger?.Debug($"Executing SysWriteDeviceManufacturingDataV1(id: DeviceManufacturingDataIds.{id}, data: {data.ToHexString(" ")})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        public IPiccoloCommand<INullResponse> CreateCommand(DeviceManufacturingDataIds id, IReadOnlyList<byte> data)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            // Null is rejected before the length test reads Count.
            data.ThrowIfNull(nameof(data));
            // Accepts 1 to 20 bytes inclusive. Both an empty buffer and a 21-byte buffer throw
            // before anything is logged or encoded.
            if (data.Count < 1 || data.Count > (20)) throw new ArgumentOutOfRangeException(nameof(data), $"Invalid data length of '{data.Count}'. The buffer should have at least {1} byte(s) and at most {20} byte(s).");
            
            _logger?.Debug($"Creating SysWriteDeviceManufacturingDataV1(id: DeviceManufacturingDataIds.{id}, data: {data.ToHexString(" ")})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(id, data),
                _isProgrammingLockRequired);
        }
        
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 15;

        public static IReadOnlyList<byte> ToBytes(DeviceManufacturingDataIds id, IReadOnlyList<byte> data)
        {
            var bytes = new List<byte>
            {
                CmdId,
                SubcmdId
            };
            
            // Two id bytes plus the data. For 3 data bytes this is 5, giving an 8-byte frame. At
            // the 20-byte limit the count is 22.
            byte byteCount = (byte)(data.Count + 2);
            bytes.Add(byteCount);
            
            // The enum value takes two bytes, which is the width FromBytes reads back with
            // GetUInt16 at position 3.
            bytes.AddRange(((int)id).ToBigEndianBytes(2));
            
            // The range test is repeated because ToBytes is public and can be called without
            // CreateCommand. When it throws, the header already added is discarded with the list.
            if (data.Count < 1 || data.Count > (20)) throw new ArgumentOutOfRangeException(nameof(data), $"Invalid data length of '{data.Count}'. The buffer should have at least {1} byte(s) and at most {20} byte(s).");
            bytes.AddRange(data);
            
            return bytes;
        }
        
        public static (byte byteCount, DeviceManufacturingDataIds id, IReadOnlyList<byte> data) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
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
            
            var byteCount = bytes.Array[bytes.Offset + 2];
            
            // A segment shorter than 5 bytes yields id 0, and empty data on the next line, instead
            // of throwing.
            DeviceManufacturingDataIds id = (DeviceManufacturingDataIds)(bytes.Count >= 5 ? bytes.GetUInt16(3) : 0);

            // The data length is the count byte minus the two id bytes, so a count of 5 yields the
            // 3 bytes starting at position 5.
            byte[] data = bytes.Count < 5 ? Array.Empty<byte>() : bytes.Skip(5).Take(byteCount - 2).ToArray();
            
            // The frame ends at count + 3, so with count 5 anything from position 8 on is returned
            // as the remainder.
            remainingBytes = bytes.Count > (byteCount + 3) ? bytes.Skip(byteCount + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (byteCount, id, data );
        }
    }
}
