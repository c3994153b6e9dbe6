/*
 * Builds, sends and parses the RF test request that starts a single-channel RSSI test, taking a
 * channel byte and a 32-bit on-time. StartSingleChannelRssiTestAsync builds through CreateCommand,
 * which checks the capability and both argument ranges before wrapping the ToBytes frame. The
 * frame is cmd id, subcmd id, size, test id, channel and then the on-time big-endian. FromBytes
 * reads the same layout back and returns the size byte, channel and on-time as a tuple with any
 * trailing bytes.
 */
using PRINOZO.Common.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RfStartSingleChannelRssiTestV1Command
        : IRfStartSingleChannelRssiTestV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x13;

        public static byte SubcmdId { get; } = 0x0d;

        public static RfTestIds TestCommandId { get; } = RfTestIds.StartSingleChannelRssiTest;

        // Bit mapping
        public const int CapabilityBitIndex = 0x1f; // 31

        public bool IsSupported { get; }

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        // Property required parameter is specified
        private readonly bool _isProgrammingLockRequired = true;

        // Command constructor
        public RfStartSingleChannelRssiTestV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Get the capability for the property
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        public Task StartSingleChannelRssiTestAsync(byte channel, uint onTime)
        {
            // Creating the command first means range or support errors throw here, before the log
            // line and before the processor is called.
            var command = CreateCommand(channel,  onTime);

            _logger?.Debug($"Executing RfStartSingleChannelRssiTestV1(channel: {channel}, onTime: {onTime})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(byte channel, uint onTime)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            // Channel is limited to 0 through 0x27 (39) and on-time to 0 through 0x7FFFFFFF, the
            // top bit of the 32-bit value being excluded.
            channel.ThrowIfOutOfBounds(nameof(channel), (byte)0x00, (byte)0x27);
            onTime.ThrowIfOutOfBounds(nameof(onTime), 0x00000000u, 0x7fffffffu);

            _logger?.Debug($"Creating RfStartSingleChannelRssiTestV1(channel: {channel}, onTime: {onTime})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(channel, onTime), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(byte channel, uint onTime)
        {
            var bytes = new List<byte>()
            {
                0x13,
                0x0d
            };

            // Six payload bytes: the test id, the channel and four on-time bytes; channel 5 with
            // on-time 1000 gives 13 0D 06, the id, 05, then 00 00 03 E8.
            const byte payloadSize = 0x06;
            bytes.Add(payloadSize);
            bytes.AddRange(((int)RfTestIds.StartSingleChannelRssiTest).ToBigEndianBytes(1));
            bytes.AddRange(channel.ToBigEndianBytes(1));
            bytes.AddRange(onTime.ToBigEndianBytes(4));
            return bytes;
        }

        public static (byte payloadSize, byte channel, uint onTime) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The first four bytes are read without a length check, so at least four are required.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[(bytes.Offset + 1)] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var payloadSize = bytes.Array[(bytes.Offset + 2)];

            if (bytes.Array[(bytes.Offset + 3)] != (byte)RfTestIds.StartSingleChannelRssiTest)
            {
                throw new PiccoloProtocolCommandException("Unexpected testCommandId value");
            }

            // The channel is taken from index 4 only when present, else 0.
            var channel = (bytes.Count >= (5)) ? bytes.Array[(bytes.Offset + 4)] : (byte)0;
            // The on-time is read at index 5 only when all four bytes through index 8 exist;
            // otherwise it is 0.
            var onTime = (bytes.Count >= (9)) ? bytes.GetUInt32(5, true) : (uint)0;

            // The frame spans payloadSize plus three header bytes, nine for size 6; bytes past
            // that are returned as the remainder.
            remainingBytes = ((bytes.Count > (payloadSize + 3))) ? bytes.Skip(payloadSize + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            // The raw size byte is returned as well, so callers can see what the frame declared.
            return (payloadSize, channel, onTime);
        }
    }
}
