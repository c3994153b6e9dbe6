using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    ///  Implementation of DFU Set Control Flags V1 command.
    /// </summary>
    internal class DfuSetControlFlagsV1Command : IDfuSetControlFlagsV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Gets the service id for this command,
        /// </summary>
        public static byte ServiceId { get; } = 2;
        /// <summary>
        /// Gets the command id for this command,
        /// </summary>
        public static byte CmdId { get; } = 26;
        /// <summary>
        /// Gets the sub-command id for this command,
        /// </summary>
        public static byte SubcmdId { get; } = 4;
        /// <summary>
        /// gets the capability bit index for this command,
        /// </summary>
        public const int CapabilityBitIndex = 4;
        /// <summary>
        /// Gets a boolean indicating whether this command is supported by the device.
        /// </summary>
        public bool IsSupported { get; }
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        
        /// <summary>
        /// Unlike the DFU request, this command always asks for the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        public DfuSetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is found by the sub-command id in the capability set, here equal to
            // CapabilityBitIndex (both 4).
            IsSupported = capabilities.Contains(SubcmdId);
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public Task SetControlFlagsAsync(bool setBitsToOne, byte inhibit = 0x0, byte force = 0x0)
        {
            var command = CreateCommand(setBitsToOne, inhibit, force);
            _logger?.Debug($"Executing DfuSetControlFlagsV1(setBitsToOne: {setBitsToOne}, inhibit: {inhibit}, force: {force})");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        /// <summary>
        /// Creates a command object to send to an aid device.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, byte inhibit = 0x0, byte force = 0x0)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            // The bounds span the whole byte range, so these checks never throw.
            inhibit.ThrowIfOutOfBounds(nameof(inhibit), (byte)0x0, (byte)0xFF);
            force.ThrowIfOutOfBounds(nameof(force), (byte)0x0, (byte)0xFF);
            _logger?.Debug($"Creating DfuSetControlFlagsV1(setBitsToOne: {setBitsToOne}, inhibit: {inhibit}, force: {force})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(setBitsToOne, inhibit, force), _isProgrammingLockRequired);
        }
        /// <summary>
        /// Serializes command parameters to bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool setBitsToOne, byte inhibit, byte force)
        {
            // Layout is cmdId, subcmdId, then a fixed length of 3 covering the flag byte, inhibit
            // and force.
            var data = new List<byte>
            {
                26,
                4,
                3
            };

            // Only bit 0 is used: it is set when setBitsToOne is true, all other bits stay clear.
            byte controlFlagsBitsToClear = (byte)0x0;
            if (setBitsToOne) {
                controlFlagsBitsToClear |= 0x1;
            }
            data.Add(controlFlagsBitsToClear);

            data.AddRange(inhibit.ToBigEndianBytes(1)); // inhibit
            data.AddRange(force.ToBigEndianBytes(1)); // force

            return data;
        }
        /// <summary>
        /// Deserializes bytes to command parameters. The remaining bytes that were not deserialized are sliced from the provided collection of bytes.
        /// </summary>
        public static (byte LengthOfRequest, bool ControlFlagsBitsToClear, byte Inhibit, byte Force) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The first two bytes must be this command's ids; the method reads them without a
            // length check.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Only the low four bits of the length byte are kept.
            var lengthOfRequest = (byte)(((uint)(bytes.Array[bytes.Offset + 2] & 0xF)));
            // A missing fourth byte reads as false, the same as a clear bit 0.
            var controlFlagsBitsToClear = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] & 0x1) != 0);
            // Inhibit and force default to 0 when the input ends early, matching the serializer's
            // defaults.
            var inhibit = (byte)(bytes.Count < 5 ? (byte)0 : bytes.Array[bytes.Offset + 4]); // Default to zero if not provided
            var force = (byte)(bytes.Count < 6 ? (byte)0 : bytes.Array[bytes.Offset + 5]); // Default to zero if not provided

            // The remaining bytes that were not deserialized
            remainingBytes = bytes.Count > (lengthOfRequest + 3) ? bytes.Skip(lengthOfRequest + 3) : PiccoloProtocolExtensions.EmptyByteArray;

            return (lengthOfRequest, controlFlagsBitsToClear, inhibit, force);
        }
    }
}
