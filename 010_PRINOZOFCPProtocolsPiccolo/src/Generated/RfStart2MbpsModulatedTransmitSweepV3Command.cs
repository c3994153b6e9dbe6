/*
 * Builds, sends and parses the Piccolo request that starts a modulated 2 Mbps transmit sweep over
 * a caller-supplied list of channels. Start2MbpsModulatedTransmitSweepAsync calls CreateCommand,
 * which checks the capability fixed at construction and the argument ranges. CreateCommand then
 * wraps the variable-length ToBytes payload in a command with no response data for the injected
 * processor. FromBytes parses that layout back, using the length byte both to size the trailing
 * channel list and to find any bytes after the frame.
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

    public interface IRfStart2MbpsModulatedTransmitSweepV3Command : IIsSupportedCommand
    {
        /// <summary>
        /// Index tested against the capability set in the constructor.
        /// </summary>
        const int CapabilityBitIndex = 22;

        /// <summary>
        /// Starts 2MBPS modulated RF transmit sweep with PiccoloV2 update.
        /// </summary>
        /// <param name="power">Transmit power table index. Value must range from -20 to 6 dBm in 2dB steps</param>
        /// <param name="packetType">The packet type.</param>
        /// <param name="onTime">The transmit duration in milliseconds.</param>
        /// <param name="offTime">The delay between subsequent transmissions in milliseconds.</param>
        /// <param name="phyMode">2Mbps LE uncoded [1] or Long Range coded [2].</param>
        /// <param name="channels">The channels to include in the sweep.</param>
        /// <param name="channelArray">Array of Nchannels Piccolo channel numbers.</param>
        /// <returns></returns>
        Task Start2MbpsModulatedTransmitSweepAsync(sbyte power, RfTestPacketTypes packetType, uint onTime, uint offTime, byte phyMode, byte channels, IReadOnlyList<byte> channelArray);

        IPiccoloCommand<INullResponse> CreateCommand(sbyte power, RfTestPacketTypes packetType, uint onTime, uint offTime, byte phyMode, byte channels, IReadOnlyList<byte> channelArray);
    }

    internal class RfStart2MbpsModulatedTransmitSweepV3Command : IRfStart2MbpsModulatedTransmitSweepV3Command
    {
        public const int CapabilityBitIndex = IRfStart2MbpsModulatedTransmitSweepV3Command.CapabilityBitIndex;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly PRINOZO.Common.Logging.ICategorizedLogger _logger;

        public RfStart2MbpsModulatedTransmitSweepV3Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            PRINOZO.Common.Logging.ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            // IsSupported is settled here once; later changes to the set are not seen by this
            // instance.
            this.IsSupported = capabilities.Contains(RfStart2MbpsModulatedTransmitSweepV3Command.CapabilityBitIndex);
            this._logger = logger;
        }

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = true;

        public static byte ServiceId { get; } = (byte)PiccoloServiceType.Programming;

        public static byte CmdId { get; } = 0x13;

        public static byte SubcmdId { get; } = 0x0d;

        /// <summary>
        /// The test id byte is written and checked as the literal 8; ToBytes and FromBytes do not
        /// consult this property.
        /// </summary>
        public static RfTestIds TestCommandId { get; } = RfTestIds.Start2MbpsModulatedTransmitSweep;

        public Task Start2MbpsModulatedTransmitSweepAsync(sbyte power, RfTestPacketTypes packetType, uint onTime, uint offTime, byte phyMode, byte channels, IReadOnlyList<byte> channelArray)
        {
            // Arguments are validated while the command is built, so failures throw directly from
            // this call and no Executing line is logged.
            var command = this.CreateCommand(power, packetType, onTime, offTime, phyMode, channels, channelArray);
            this._logger?.Debug($"Executing RfStart2MbpsModulatedTransmitSweepV3(power: {power}, packetType: RfTestPacketTypes.{packetType}, onTime: {onTime}, offTime: {offTime}, phyMode: {phyMode}, channels: {channels}, channelArray: {channelArray})");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(sbyte power, RfTestPacketTypes packetType, uint onTime, uint offTime, byte phyMode, byte channels, IReadOnlyList<byte> channelArray)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException(
                    $"Command not supported");
            }

            // Accepted values: power −20 to 6, both times 0 to int.MaxValue, phyMode 1–2, channels
            // 1–40, and a non-null channelArray; packetType and the individual channelArray
            // entries are not checked.
            power.ThrowIfOutOfBounds(nameof(power), (sbyte)(-20), (sbyte)6);
            onTime.ThrowIfOutOfBounds(nameof(onTime), 0u, 2147483647u);
            offTime.ThrowIfOutOfBounds(nameof(offTime), 0u, 2147483647u);
            phyMode.ThrowIfOutOfBounds(nameof(phyMode), (byte)1, (byte)2);
            channels.ThrowIfOutOfBounds(nameof(channels), (byte)1, (byte)40);
            channelArray.ThrowIfNull(nameof(channelArray));
            this._logger?.Debug($"Creating RfStart2MbpsModulatedTransmitSweepV3(power: {power}, packetType: RfTestPacketTypes.{packetType}, onTime: {onTime}, offTime: {offTime}, phyMode: {phyMode}, channels: {channels}, channelArray: {channelArray})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)RfStart2MbpsModulatedTransmitSweepV3Command.ServiceId, RfStart2MbpsModulatedTransmitSweepV3Command.ToBytes(power, packetType, onTime, offTime, phyMode, channels, channelArray), this._isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(sbyte power, RfTestPacketTypes packetType, uint onTime, uint offTime, byte phyMode, byte channels, IReadOnlyList<byte> channelArray)
        {
            var bytes = new List<byte>() { RfStart2MbpsModulatedTransmitSweepV3Command.CmdId, RfStart2MbpsModulatedTransmitSweepV3Command.SubcmdId };
            // Thirteen fixed bytes follow the length byte before the channel list: test id, power,
            // packetType, phyMode and channels at one byte each, plus two four-byte times. With
            // three channels the length is 16 and the frame is 19 bytes. The byte cast keeps the
            // true count only up to 242 channels.
            byte remainingBytesLength = (byte)(channelArray.Count + 13);
            bytes.Add(remainingBytesLength);
            bytes.AddRange(8.ToBigEndianBytes(1));
            // Power goes out as its two's-complement byte; for example, −4 is written as 0xFC.
            bytes.Add(unchecked((byte)power));
            bytes.AddRange(((int)packetType).ToBigEndianBytes(1));
            bytes.AddRange(onTime.ToBigEndianBytes(4));
            bytes.AddRange(offTime.ToBigEndianBytes(4));
            bytes.AddRange(phyMode.ToBigEndianBytes(1));
            bytes.AddRange(channels.ToBigEndianBytes(1));
            // Channel numbers are copied as-is after the fixed fields, starting at frame offset
            // 16.
            bytes.AddRange(channelArray);
            return bytes;
        }

        public static (byte, sbyte, RfTestPacketTypes, uint, uint, byte, byte, IReadOnlyList<byte>) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Offsets 0–3 are read before any Count check, so the segment needs at least four
            // bytes. An unexpected cmd id, subcmd id or test id throws.
            if (bytes.Array[bytes.Offset] != RfStart2MbpsModulatedTransmitSweepV3Command.CmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != RfStart2MbpsModulatedTransmitSweepV3Command.SubcmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
            }

            byte remainingBytesLength = (byte)bytes.Array[bytes.Offset + 2];
            if (bytes.Array[bytes.Offset + 3] != 8)
            {
                throw new PiccoloProtocolCommandException($"Unexpected testCommandId value");
            }

            // Fixed fields beyond the end of the segment fall back to defaults; only the channel
            // list below throws when the data is short.
            sbyte power = bytes.Count < 5 ? default(sbyte) : unchecked((sbyte)bytes.Array[bytes.Offset + 4]);
            RfTestPacketTypes packetType = bytes.Count < 6 ? default(RfTestPacketTypes) : (RfTestPacketTypes)(int)bytes.Array[bytes.Offset + 5];
            uint onTime = bytes.Count < 10 ? default(uint) : (uint)bytes.GetUInt32(6, true);
            uint offTime = bytes.Count < 14 ? default(uint) : (uint)bytes.GetUInt32(10, true);
            byte phyMode = bytes.Count < 15 ? default(byte) : (byte)bytes.Array[bytes.Offset + 14];
            byte channels = bytes.Count < 16 ? default(byte) : (byte)bytes.Array[bytes.Offset + 15];
            // The list starts at offset 16, and its expected size is the declared length minus 13.
            // For example, a declared length of 16 means three channel bytes at offsets 16–18.
            var channelArrayBytes = bytes.TakeRange(16, (16 + remainingBytesLength - 13)).ToArray();
            // Fewer bytes than the expected size raises ArgumentOutOfRangeException, not the
            // protocol exception used for header mismatches.
            if (channelArrayBytes.Length < remainingBytesLength - 13)
            {
                throw new ArgumentOutOfRangeException("channelArray", FormattableString.Invariant($"Bytes count is less than expected array length length - 13."));
            }

            var channelArray = (IReadOnlyList<byte>)channelArrayBytes;
            // The frame occupies the declared length plus three header bytes. Anything after it is
            // returned; otherwise the shared empty array is returned.
            remainingBytes =
                (bytes.Count > remainingBytesLength + 3) ?
                    bytes.Skip(remainingBytesLength + 3) :
                    PiccoloProtocolExtensions.EmptyByteArray;
            return (remainingBytesLength, power, packetType, onTime, offTime, phyMode, channels, channelArray);
        }
    }
}
