/*
 * Builds, sends and parses a control-flags command on Piccolo service 0x02. SetControlFlagsAsync
 * gets the command from CreateCommand and passes it to the command processor, whose result carries
 * no response data. CreateCommand rejects the command unless capability bit 4 was in the set given
 * to the constructor. ToBytes and FromBytes mirror each other: cmdId 0x1D, subcmdId 0x04 and a
 * remaining-length byte of 3, then one byte each for the set/clear bit, the control flags and the
 * force value.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;


    internal class SrSetControlFlagsV1Command : ISrSetControlFlagsV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 4;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Set to true and never changed, so each command built here carries the programming-lock
        /// flag, unlike the Sup commands, whose field stays false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        public SrSetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Read once, so later edits to the capabilities set do not change IsSupported.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x1D;  // 29

        public static byte SubcmdId { get; } = 0x04;  // 4

        public bool IsSupported { get; }

        public Task SetControlFlagsAsync(bool setBitsToOne, SrSetControlFlagsV1ControlFlags controlFlags, byte force = 0)
        {
            var command = this.CreateCommand(setBitsToOne, controlFlags, force);
            _logger?.Debug($"Executing SrSetControlFlagsV1(setBitsToOne: {setBitsToOne}, controlFlags: SrSetControlFlagsV1ControlFlags.{controlFlags}, force: {force})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, SrSetControlFlagsV1ControlFlags controlFlags, byte force = 0)
        {
            // Checked before the arguments, so an unsupported device fails with
            // PiccoloProtocolCommandException even when the arguments are valid.
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            force.ThrowIfOutOfBounds(nameof(force), 0x00, 0xFF);
            _logger?.Debug($"Creating SrSetControlFlagsV1(setBitsToOne: {setBitsToOne}, controlFlags: SrSetControlFlagsV1ControlFlags.{controlFlags}, force: {force})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(setBitsToOne, controlFlags, force), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(bool setBitsToOne, SrSetControlFlagsV1ControlFlags controlFlags, byte force)
        {
            // The length byte 0x03 counts the three payload bytes appended below, so adding or
            // removing a field means changing it too.
            var bytes = new List<byte>
         {
            // cmdId
            0x1D,

            // subcmdId
            0x04,

            // lengthRemainingInBytes
            0x03,

            };


            // setBitsToOne
            byte setBitsToOneBits = 0;
            if (setBitsToOne)
            {
                // Only bit 0 carries the flag, and the other bits stay zero.
                setBitsToOneBits |= 0b00000001;
            }

            bytes.Add(setBitsToOneBits);


            // controlFlags
            bytes.AddRange(((int)controlFlags).ToBigEndianBytes(1));


            // force
            bytes.AddRange(force.ToBigEndianBytes(1));


            // Example: true, flags value 5 and force 0 give 1D 04 03 01 05 00.
            return bytes;
        }

        /// <summary>
        /// Reads the three header bytes from the segment's underlying array without a count check,
        /// so the caller must pass at least those. Payload fields missing at the end fall back to
        /// false or zero, and only the low four bits of the length byte are kept.
        /// </summary>
        public static (byte Length, bool SetBitsToOne, SrSetControlFlagsV1ControlFlags ControlFlags, byte Force) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // cmdId
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            // subcmdId
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // length
            var length
                = (byte)(
                    (bytes.Array[bytes.Offset + 2] & 0b00001111) >> 0
                );
            // setBitsToOne
            var setBitsToOne
                = bytes.Count < 3 + 1
                ? false
                : ((bytes.Array[bytes.Offset + 3] & 0b00000001) >> 0) != 0;
            // controlFlags
            var controlFlags
                = (SrSetControlFlagsV1ControlFlags)(
                    bytes.Count < 3 + 2
                    ? (byte)0x00
                    : bytes.Array[bytes.Offset + 4]
                );
            // force
            var force
                = bytes.Count < 3 + 3
                ? (byte)0x00
                : bytes.Array[bytes.Offset + 5];

            // Skips the header plus the declared length. For the example above, Count 6 is not
            // greater than 3 + 3, so remainingBytes is empty, while one extra trailing byte would
            // come back as a one-byte segment.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, setBitsToOne, controlFlags, force);
        }
    }
}
