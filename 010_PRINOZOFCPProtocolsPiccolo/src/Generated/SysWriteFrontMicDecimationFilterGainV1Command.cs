/*
 * Writes the front microphone decimation filter gain, a double, as a two-byte fixed-point
 * manufacturing data record with id 0x582. CreateCommand checks the capability and checks the gain
 * against the bounds -66.25 and -0.0625 before ToBytes converts it. The finished command goes to
 * the processor with the programming lock requested and no response payload. FromBytes validates
 * the header and the id, then converts the two value bytes back using the same fixed-point
 * parameters.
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
    internal class SysWriteFrontMicDecimationFilterGainV1Command : ISysWriteFrontMicDecimationFilterGainV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 15;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }
        
        private readonly bool _isProgrammingLockRequired = true;
        
        public SysWriteFrontMicDecimationFilterGainV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated once at construction, so later changes to the set are not seen.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task WriteFrontMicDecimationFilterGainAsync(double filterGain)
        {
            var command = CreateCommand(filterGain);
            _logger?.Debug($"Executing SysWriteFrontMicDecimationFilterGainV1(filterGain: {filterGain})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        public IPiccoloCommand<INullResponse> CreateCommand(double filterGain)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            // The bounds check runs before logging and encoding, so an out-of-range gain never
            // reaches ToFixedPointBytes.
            filterGain.ThrowIfOutOfBounds(nameof(filterGain), -66.25, -0.0625);
            
            _logger?.Debug($"Creating SysWriteFrontMicDecimationFilterGainV1(filterGain: {filterGain})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(filterGain),
                _isProgrammingLockRequired);
        }
        
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 15;
        public static DeviceManufacturingDataIds Id => DeviceManufacturingDataIds.FrontMicDecimationFilterGain;

        public static IReadOnlyList<byte> ToBytes(double filterGain)
        {
            var bytes = new List<byte>
            {
                CmdId,
                SubcmdId
            };
            
            // Two value bytes plus the two id bytes gives 4, so the frame is 7 bytes long.
            byte byteCount = (2) + 2;
            bytes.Add(byteCount);
            
            bytes.AddRange(((ushort)0x582).ToBigEndianBytes(2));
            // The mask starts at zero, so after the next line it holds only the converted value.
            var __mask = (uint)0;
            // The ToFixedPointBytes result is read as an unsigned 24-bit value from its start and
            // ORed into the mask. The next line then cuts it down to two bytes.
            __mask |= filterGain.ToFixedPointBytes(-66.25, -0.0625, true, 7, 4).GetUInt24(0);
            // Written with a width of two bytes, which matches the count byte and the 7-byte
            // minimum that FromBytes checks.
            bytes.AddRange(((uint)(__mask)).ToBigEndianBytes(2));
            
            return bytes;
        }
        
        public static double FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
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
            
            var id = bytes.GetUInt16(3);
            if (id != 0x582)
            {
                throw new PiccoloProtocolCommandException($"Unexpected id value");
            }

            // The arguments -66.25, -0.0625, true, 7, 4 must stay identical to those in ToBytes,
            // or values stop round-tripping. A segment shorter than 7 bytes yields 0, which lies
            // outside the range CreateCommand accepts for writes.
            double filterGain = (bytes.Count >= 7 ? bytes.GetDoubleFromFixedPointBytes(5, -66.25, -0.0625, true, 7, 4) : 0);
            
            // With a count of 4 the frame ends at position 7, and any later bytes are returned as
            // remainingBytes.
            remainingBytes = bytes.Count > (byteCount + 3) ? bytes.Skip(byteCount + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return filterGain;
        }
    }
}
