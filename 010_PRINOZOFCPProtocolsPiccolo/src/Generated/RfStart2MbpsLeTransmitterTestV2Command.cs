/*
 * Builds, sends and parses the Piccolo request that starts a 2 Mbps LE transmitter test with a PHY
 * mode byte. Callers use Start2MbpsLeTransmitterTestAsync. It has CreateCommand check support and
 * the argument ranges, then wraps the ToBytes payload in a command with no response data and
 * passes it to the injected processor. Support is fixed once, at construction, from the capability
 * set. FromBytes is the static inverse of ToBytes: it reads a frame in that layout and returns any
 * bytes that follow it.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #nullable disable
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols;

    public interface IRfStart2MbpsLeTransmitterTestV2Command : IIsSupportedCommand
    {
        /// <summary>
        /// Index looked up in the capability set passed to the constructor; the class re-exports it
        /// as its own constant.
        /// </summary>
        const int CapabilityBitIndex = 20;

        /// <summary>
        /// Starts 2MBPS LE RF transmitter test.
        /// </summary>
        /// <param name="channel">Device channel.</param>
        /// <param name="packetLength">Packet Length.</param>
        /// <param name="packetType">The packet type.</param>
        /// <param name="transmitTime">The transmit duration in milliseconds.</param>
        /// <param name="transmitDelay">The delay between subsequent transmissions in milliseconds.</param>
        /// <returns></returns>
        Task Start2MbpsLeTransmitterTestAsync(byte channel, byte packetLength, RfTestPacketTypes packetType, uint transmitTime, uint transmitDelay, byte phyMode);

        IPiccoloCommand<INullResponse> CreateCommand(byte channel, byte packetLength, RfTestPacketTypes packetType, uint transmitTime, uint transmitDelay, byte phyMode);
    }

    internal class RfStart2MbpsLeTransmitterTestV2Command : IRfStart2MbpsLeTransmitterTestV2Command
    {
        public const int CapabilityBitIndex = IRfStart2MbpsLeTransmitterTestV2Command.CapabilityBitIndex;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly PRINOZO.Common.Logging.ICategorizedLogger _logger;

        public RfStart2MbpsLeTransmitterTestV2Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            PRINOZO.Common.Logging.ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            // Support is computed only here, so later changes to the capability set have no effect
            // on this instance; capabilities must be non-null because Contains is called on it.
            this.IsSupported = capabilities.Contains(RfStart2MbpsLeTransmitterTestV2Command.CapabilityBitIndex);
            this._logger = logger;
        }

        public bool IsSupported { get; }

        /// <summary>
        /// Passed unchanged to every command this class creates.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        public static byte ServiceId { get; } = (byte)PiccoloServiceType.Programming;

        /// <summary>
        /// CmdId and SubcmdId form the first two bytes of every frame and are the first things
        /// FromBytes checks.
        /// </summary>
        public static byte CmdId { get; } = 0x13;

        public static byte SubcmdId { get; } = 0x0d;

        /// <summary>
        /// ToBytes and FromBytes write and check the literal 6 for the test id byte rather than
        /// reading this property.
        /// </summary>
        public static RfTestIds TestCommandId { get; } = RfTestIds.Start2MbpsLeTransmitterTest;

        public Task Start2MbpsLeTransmitterTestAsync(byte channel, byte packetLength, RfTestPacketTypes packetType, uint transmitTime, uint transmitDelay, byte phyMode)
        {
            // The command is built before logging, so an unsupported command or an out-of-range
            // argument throws straight out of this call rather than through the returned task, and
            // no Executing line is logged.
            var command = this.CreateCommand(channel, packetLength, packetType, transmitTime, transmitDelay, phyMode);
            this._logger?.Debug($"Executing RfStart2MbpsLeTransmitterTestV2(channel: {channel}, packetLength: {packetLength}, packetType: RfTestPacketTypes.{packetType}, transmitTime: {transmitTime}, transmitDelay: {transmitDelay}, phyMode: {phyMode})");
            // The returned task is the processor's own; this method adds no await or error
            // handling.
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(byte channel, byte packetLength, RfTestPacketTypes packetType, uint transmitTime, uint transmitDelay, byte phyMode)
        {
            // The support check runs before the range checks, so on an unsupported device a bad
            // argument still produces the not-supported exception.
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException(
                    $"Command not supported");
            }

            // Ranges enforced before encoding: channel 0–39, packetLength 0–37, both times at most
            // int.MaxValue, and phyMode 1 or 2; packetType is not checked.
            channel.ThrowIfOutOfBounds(nameof(channel), (byte)0, (byte)39);
            packetLength.ThrowIfOutOfBounds(nameof(packetLength), (byte)0, (byte)37);
            transmitTime.ThrowIfOutOfBounds(nameof(transmitTime), 0u, 2147483647u);
            transmitDelay.ThrowIfOutOfBounds(nameof(transmitDelay), 0u, 2147483647u);
            phyMode.ThrowIfOutOfBounds(nameof(phyMode), (byte)1, (byte)2);
            this._logger?.Debug($"Creating RfStart2MbpsLeTransmitterTestV2(channel: {channel}, packetLength: {packetLength}, packetType: RfTestPacketTypes.{packetType}, transmitTime: {transmitTime}, transmitDelay: {transmitDelay}, phyMode: {phyMode})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)RfStart2MbpsLeTransmitterTestV2Command.ServiceId, RfStart2MbpsLeTransmitterTestV2Command.ToBytes(channel, packetLength, packetType, transmitTime, transmitDelay, phyMode), this._isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(byte channel, byte packetLength, RfTestPacketTypes packetType, uint transmitTime, uint transmitDelay, byte phyMode)
        {
            var bytes = new List<byte>() { RfStart2MbpsLeTransmitterTestV2Command.CmdId, RfStart2MbpsLeTransmitterTestV2Command.SubcmdId };
            // Counts the bytes after this length byte: test id 1 + channel 1 + packetLength 1 +
            // packetType 1 + transmitTime 4 + transmitDelay 4 + phyMode 1 = 13, so every frame is
            // 16 bytes long.
            byte remainingBytesLength = 13;
            bytes.Add(remainingBytesLength);
            bytes.AddRange(6.ToBigEndianBytes(1));
            bytes.AddRange(channel.ToBigEndianBytes(1));
            bytes.AddRange(packetLength.ToBigEndianBytes(1));
            // The enum is cast to int and written as a single byte.
            bytes.AddRange(((int)packetType).ToBigEndianBytes(1));
            // For transmitTime 1000 and transmitDelay 0 the frame carries 00 00 03 E8 and then 00
            // 00 00 00 at offsets 7–14. FromBytes reads these back with GetUInt32 at offsets 7 and
            // 11.
            bytes.AddRange(transmitTime.ToBigEndianBytes(4));
            bytes.AddRange(transmitDelay.ToBigEndianBytes(4));
            bytes.AddRange(phyMode.ToBigEndianBytes(1));
            return bytes;
        }

        public static (byte, byte, byte, RfTestPacketTypes, uint, uint, byte) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The first four bytes are read without checking Count, so the segment must hold at
            // least four bytes. A mismatch in the cmd id, subcmd id or test id throws
            // PiccoloProtocolCommandException.
            if (bytes.Array[bytes.Offset] != RfStart2MbpsLeTransmitterTestV2Command.CmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != RfStart2MbpsLeTransmitterTestV2Command.SubcmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
            }

            // Returned as the first tuple element and also used to find where this frame ends.
            byte remainingBytesLength = (byte)bytes.Array[bytes.Offset + 2];
            if (bytes.Array[bytes.Offset + 3] != 6)
            {
                throw new PiccoloProtocolCommandException($"Unexpected testCommandId value");
            }

            // Each later field falls back to its default when the segment is too short to contain
            // it, so a truncated frame decodes to zeros instead of throwing.
            byte channel = bytes.Count < 5 ? default(byte) : (byte)bytes.Array[bytes.Offset + 4];
            byte packetLength = bytes.Count < 6 ? default(byte) : (byte)bytes.Array[bytes.Offset + 5];
            RfTestPacketTypes packetType = bytes.Count < 7 ? default(RfTestPacketTypes) : (RfTestPacketTypes)(int)bytes.Array[bytes.Offset + 6];
            uint transmitTime = bytes.Count < 11 ? default(uint) : (uint)bytes.GetUInt32(7, true);
            uint transmitDelay = bytes.Count < 15 ? default(uint) : (uint)bytes.GetUInt32(11, true);
            byte phyMode = bytes.Count < 16 ? default(byte) : (byte)bytes.Array[bytes.Offset + 15];
            // Skips the three header bytes plus the declared length. For example, a 16-byte frame
            // followed by two more bytes declares 13, so 16 bytes are skipped and remainingBytes
            // holds the last two.
            remainingBytes =
                (bytes.Count > remainingBytesLength + 3) ?
                    bytes.Skip(remainingBytesLength + 3) :
                    PiccoloProtocolExtensions.EmptyByteArray;
            return (remainingBytesLength, channel, packetLength, packetType, transmitTime, transmitDelay, phyMode);
        }
    }
}
