/*
 * Builds, sends and parses the Piccolo request that starts a 2 Mbps LE transmitter test with a PHY
 * mode and a signed transmit power. Start2MbpsLeTransmitterTestAsync has CreateCommand confirm the
 * capability recorded at construction and check every ranged argument. It then hands the ToBytes
 * payload to the injected processor, wrapped in a command with no response data. FromBytes reads a
 * frame in the layout ToBytes writes and hands back any bytes past it.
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

    public interface IRfStart2MbpsLeTransmitterTestV3Command : IIsSupportedCommand
    {
        /// <summary>
        /// Looked up once in the constructor's capability set to fix IsSupported.
        /// </summary>
        const int CapabilityBitIndex = 29;

        /// <summary>
        /// Starts 2MBPS LE RF transmitter test.
        /// </summary>
        /// <param name="channel">Device channel.</param>
        /// <param name="packetLength">Packet Length.</param>
        /// <param name="packetType">The packet type.</param>
        /// <param name="transmitTime">The transmit duration in milliseconds.</param>
        /// <param name="transmitDelay">The delay between subsequent transmissions in milliseconds.</param>
        /// <returns></returns>
        Task Start2MbpsLeTransmitterTestAsync(byte channel, byte packetLength, RfTestPacketTypes packetType, uint transmitTime, uint transmitDelay, byte phyMode, sbyte power);

        IPiccoloCommand<INullResponse> CreateCommand(byte channel, byte packetLength, RfTestPacketTypes packetType, uint transmitTime, uint transmitDelay, byte phyMode, sbyte power);
    }

    internal class RfStart2MbpsLeTransmitterTestV3Command : IRfStart2MbpsLeTransmitterTestV3Command
    {
        public const int CapabilityBitIndex = IRfStart2MbpsLeTransmitterTestV3Command.CapabilityBitIndex;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly PRINOZO.Common.Logging.ICategorizedLogger _logger;

        public RfStart2MbpsLeTransmitterTestV3Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            PRINOZO.Common.Logging.ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            // Evaluated only here; the capability set must be non-null because Contains is called
            // on it.
            this.IsSupported = capabilities.Contains(RfStart2MbpsLeTransmitterTestV3Command.CapabilityBitIndex);
            this._logger = logger;
        }

        public bool IsSupported { get; }

        /// <summary>
        /// Handed unchanged to each command that CreateCommand returns.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        public static byte ServiceId { get; } = (byte)PiccoloServiceType.Programming;

        public static byte CmdId { get; } = 0x13;

        public static byte SubcmdId { get; } = 0x0d;

        /// <summary>
        /// ToBytes and FromBytes use the literal 15 for the test id byte and do not read this
        /// property.
        /// </summary>
        public static RfTestIds TestCommandId { get; } = RfTestIds.Start2MbpsLeTransmitterTestV2;

        public Task Start2MbpsLeTransmitterTestAsync(byte channel, byte packetLength, RfTestPacketTypes packetType, uint transmitTime, uint transmitDelay, byte phyMode, sbyte power)
        {
            // Because CreateCommand runs first, validation failures throw synchronously out of
            // this method and the Executing log line is skipped.
            var command = this.CreateCommand(channel, packetLength, packetType, transmitTime, transmitDelay, phyMode, power);
            this._logger?.Debug($"Executing RfStart2MbpsLeTransmitterTestV3(channel: {channel}, packetLength: {packetLength}, packetType: RfTestPacketTypes.{packetType}, transmitTime: {transmitTime}, transmitDelay: {transmitDelay}, phyMode: {phyMode}, power: {power})");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(byte channel, byte packetLength, RfTestPacketTypes packetType, uint transmitTime, uint transmitDelay, byte phyMode, sbyte power)
        {
            // An unsupported command fails here, before any argument is checked.
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException(
                    $"Command not supported");
            }

            // Accepted ranges: channel 0–39, packetLength 0–37, transmitTime and transmitDelay 0
            // to int.MaxValue, phyMode 1–2, and power −20 to 6; packetType is not checked.
            channel.ThrowIfOutOfBounds(nameof(channel), (byte)0, (byte)39);
            packetLength.ThrowIfOutOfBounds(nameof(packetLength), (byte)0, (byte)37);
            transmitTime.ThrowIfOutOfBounds(nameof(transmitTime), 0u, 2147483647u);
            transmitDelay.ThrowIfOutOfBounds(nameof(transmitDelay), 0u, 2147483647u);
            phyMode.ThrowIfOutOfBounds(nameof(phyMode), (byte)1, (byte)2);
            power.ThrowIfOutOfBounds(nameof(power), (sbyte)(-20), (sbyte)6);
            this._logger?.Debug($"Creating RfStart2MbpsLeTransmitterTestV3(channel: {channel}, packetLength: {packetLength}, packetType: RfTestPacketTypes.{packetType}, transmitTime: {transmitTime}, transmitDelay: {transmitDelay}, phyMode: {phyMode}, power: {power})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)RfStart2MbpsLeTransmitterTestV3Command.ServiceId, RfStart2MbpsLeTransmitterTestV3Command.ToBytes(channel, packetLength, packetType, transmitTime, transmitDelay, phyMode, power), this._isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(byte channel, byte packetLength, RfTestPacketTypes packetType, uint transmitTime, uint transmitDelay, byte phyMode, sbyte power)
        {
            var bytes = new List<byte>() { RfStart2MbpsLeTransmitterTestV3Command.CmdId, RfStart2MbpsLeTransmitterTestV3Command.SubcmdId };
            // Counts the bytes after this one. Test id, channel, packetLength, packetType and
            // phyMode take one byte each, the two times take four bytes each, and power takes one:
            // 5 + 8 + 1 = 14, giving a 17-byte frame.
            byte remainingBytesLength = 14;
            bytes.Add(remainingBytesLength);
            bytes.AddRange(15.ToBigEndianBytes(1));
            bytes.AddRange(channel.ToBigEndianBytes(1));
            bytes.AddRange(packetLength.ToBigEndianBytes(1));
            bytes.AddRange(((int)packetType).ToBigEndianBytes(1));
            bytes.AddRange(transmitTime.ToBigEndianBytes(4));
            bytes.AddRange(transmitDelay.ToBigEndianBytes(4));
            bytes.AddRange(phyMode.ToBigEndianBytes(1));
            // Power is stored as its two's-complement byte: −20 becomes 0xEC and 6 stays 0x06.
            // FromBytes reverses this with an unchecked sbyte cast.
            bytes.Add(unchecked((byte)power));
            return bytes;
        }

        public static (byte, byte, byte, RfTestPacketTypes, uint, uint, byte, sbyte) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Bytes 0 to 3 are indexed directly through the underlying array without a Count
            // check, so at least four bytes are needed. A wrong cmd id, subcmd id or test id
            // throws.
            if (bytes.Array[bytes.Offset] != RfStart2MbpsLeTransmitterTestV3Command.CmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != RfStart2MbpsLeTransmitterTestV3Command.SubcmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
            }

            byte remainingBytesLength = (byte)bytes.Array[bytes.Offset + 2];
            if (bytes.Array[bytes.Offset + 3] != 15)
            {
                throw new PiccoloProtocolCommandException($"Unexpected testCommandId value");
            }

            // Fields past the end of the segment decode as defaults instead of failing; a 16-byte
            // segment, for example, yields power 0.
            byte channel = bytes.Count < 5 ? default(byte) : (byte)bytes.Array[bytes.Offset + 4];
            byte packetLength = bytes.Count < 6 ? default(byte) : (byte)bytes.Array[bytes.Offset + 5];
            RfTestPacketTypes packetType = bytes.Count < 7 ? default(RfTestPacketTypes) : (RfTestPacketTypes)(int)bytes.Array[bytes.Offset + 6];
            uint transmitTime = bytes.Count < 11 ? default(uint) : (uint)bytes.GetUInt32(7, true);
            uint transmitDelay = bytes.Count < 15 ? default(uint) : (uint)bytes.GetUInt32(11, true);
            byte phyMode = bytes.Count < 16 ? default(byte) : (byte)bytes.Array[bytes.Offset + 15];
            sbyte power = bytes.Count < 17 ? default(sbyte) : unchecked((sbyte)bytes.Array[bytes.Offset + 16]);
            // The declared length plus the three header bytes marks where the frame ends. With 14
            // declared, everything from byte 17 onward is returned, or the shared empty array when
            // nothing follows.
            remainingBytes =
                (bytes.Count > remainingBytesLength + 3) ?
                    bytes.Skip(remainingBytesLength + 3) :
                    PiccoloProtocolExtensions.EmptyByteArray;
            // The first element is the declared length, not a decoded argument, so the tuple has
            // one more item than the method has arguments.
            return (remainingBytesLength, channel, packetLength, packetType, transmitTime, transmitDelay, phyMode, power);
        }
    }
}
