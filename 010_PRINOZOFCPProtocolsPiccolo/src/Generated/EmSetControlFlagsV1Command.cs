/*
 * Wraps the Emergency Management set-control-flags request, which is available only when
 * capability index 4 is in the set given to the constructor. SetControlFlagsAsync builds the
 * command through CreateCommand and passes it to the shared command processor for a null response.
 * The command is created with the programming-lock flag set to true. ToBytes writes CmdId,
 * SubcmdId, a length of 3 and three argument bytes, and FromBytes parses that layout from an array
 * segment, returning the masked length first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class EmSetControlFlagsV1Command : IEmSetControlFlagsV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// This command is used to set Emergency Management control flags. 
        /// 
        /// </summary>
        public const int CapabilityBitIndex = 4;
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 24;
        public static byte SubcmdId { get; } = 4;

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = true;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public EmSetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// inhibit and force default to 0x00, so a call with only setBitsToOne sends zero in both
        /// bytes.
        /// </summary>
        public Task SetControlFlagsAsync(bool setBitsToOne, byte inhibit = 0x00, byte force = 0x00)
        {
            var command = CreateCommand(setBitsToOne, inhibit, force);
            _logger?.Debug($"Executing EmSetControlFlagsV1(setBitsToOne: {setBitsToOne}, inhibit: {inhibit}, force: {force})");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }
        
        public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, byte inhibit = 0x00, byte force = 0x00)
        {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            inhibit.ThrowIfOutOfBounds(nameof(inhibit), 0x00, 0xFF);
            force.ThrowIfOutOfBounds(nameof(force), 0x00, 0xFF);
            _logger?.Debug($"Creating EmSetControlFlagsV1(setBitsToOne: {setBitsToOne}, inhibit: {inhibit}, force: {force})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType) ServiceId, ToBytes(setBitsToOne, inhibit, force), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(bool setBitsToOne, byte inhibit, byte force)
        {
            // For setBitsToOne true, inhibit 0x02 and force 0x00 the payload is [24, 4, 3, 0x01,
            // 0x02, 0x00]. Inhibit and force each take one byte, at offsets 4 and 5, where
            // FromBytes reads them.
            var bytes = new List<byte> { CmdId, SubcmdId};
            byte length = 3;
            bytes.Add(length);
            byte setBits = 0;
            if (setBitsToOne) setBits |= 1 << 0;
            bytes.Add(setBits);
            bytes.AddRange(inhibit.ToBigEndianBytes(1));
            bytes.AddRange(force.ToBigEndianBytes(1));
            return bytes;
        }

        public static ValueTuple<byte, bool, byte, byte> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // Only the low nibble of the length byte is used, giving a length range of 0 to 15.
            var length = (byte)(bytes.Array[bytes.Offset + 2] & 0x0F);
            var setBitsToOne = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x01) != 0x00;
            // Each argument is read only if its offset lies inside the segment and otherwise
            // becomes 0 or false, so a three-byte segment returns (length, false, 0, 0).
            var inhibit = bytes.Count < 5 ? (byte)0 : bytes.Array[bytes.Offset + 4];
            var force = bytes.Count < 6 ? (byte)0 : bytes.Array[bytes.Offset + 5];
            remainingBytes = bytes.Count > (length + 3)
                ? bytes.Skip(3 + length)
                : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, setBitsToOne, inhibit, force);
        }
    }
}
