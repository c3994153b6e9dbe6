#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System.Threading.Tasks;
using PRINOZO.Common;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RfStartCwSweepTestV2Command
        : IRfStartCwSweepTestV2Command
        , IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x13;
        public static byte SubcmdId { get; } = 0x0d;
        public static RfTestIds TestCommandId { get; } = RfTestIds.StartCwSweep;
        public const int CapabilityBitIndex = 18;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = true;

        public RfStartCwSweepTestV2Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
    
    
        /// <summary>Start frequency sweeping response.</summary>
        public Task StartCwSweepTestAsync(
            sbyte power, // [range: (-20 to 6)]
            uint onTime, // [range: (0 to 2147483647)]
            uint offTime, // [range: (0 to 2147483647)]
            byte channels, // [range: (1 to 40)]
            IReadOnlyList<byte> channelArray)
        {
            var command = CreateCommand(power, onTime, offTime, channels, channelArray);
            _logger?.Debug($"Executing RfStartCwSweepTestV2(power: {power}, onTime: {onTime}, offTime: {offTime}, channels: {channels}, channelArray: {channelArray})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>Creates an <see cref="IPiccoloCommand"/> for RfStartCwSweepTestV2 command.</summary>
        public IPiccoloCommand<INullResponse> CreateCommand(
            sbyte power, // [range: (-20 to 6)]
            uint onTime, // [range: (0 to 2147483647)]
            uint offTime, // [range: (0 to 2147483647)]
            byte channels, // [range: (1 to 40)]
            IReadOnlyList<byte> channelArray)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
    
            power.ThrowIfOutOfBounds(nameof(power), (sbyte)-20, (sbyte)6);
            onTime.ThrowIfOutOfBounds(nameof(onTime), 0, 2147483647);
            offTime.ThrowIfOutOfBounds(nameof(offTime), 0, 2147483647);
            channels.ThrowIfOutOfBounds(nameof(channels), (byte)1, (byte)40);
            channelArray.ThrowIfNull(nameof(channelArray));
    
            _logger?.Debug($"Creating RfStartCwSweepTestV2(power: {power}, onTime: {onTime}, offTime: {offTime}, channels: {channels}, channelArray: {channelArray})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(power, onTime, offTime, channels, channelArray), _isProgrammingLockRequired);
        }
    
        /// <summary>Converts into bytes from the provided parameters.</summary>
        public static IReadOnlyList<byte> ToBytes(
            sbyte power,
            uint onTime,
            uint offTime,
            byte channels,
            IReadOnlyList<byte> channelArray)
        {
            var data = new List<byte>
            {
                CmdId, // (byte)CmdId
                SubcmdId, // (byte)SubcmdId
            };
            var length = (byte)(channelArray.Count + 11);
            data.Add(length);
            data.AddRange(4.ToBigEndianBytes(1));
            data.Add((byte)power);
            data.AddRange(onTime.ToBigEndianBytes(4));
            data.AddRange(offTime.ToBigEndianBytes(4));
            data.AddRange(channels.ToBigEndianBytes(1));
            data.AddRange(channelArray);
            return data;
        }

        /// <summary>Retrieves the parameters from the provided byte array.</summary>
        /// <returns>(byte Length, sbyte Power, uint OnTime, uint OffTime, byte Channels, IReadOnlyList&lt;byte&gt; ChannelArray)</returns>
        /// <exception cref="PiccoloProtocolCommandException">RfStartCwSweepTestV2 command data was not long enough.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Bytes count is less than expected array length length - 11.</exception>
        public static (byte Length, sbyte Power, uint OnTime, uint OffTime, byte Channels, IReadOnlyList<byte> ChannelArray) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) // (byte)CmdId
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) // (byte)SubcmdId
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var lengthByte = bytes.Array[bytes.Offset + 2];
            if (bytes.Array[bytes.Offset + 3] != 4)
                throw new PiccoloProtocolCommandException("Unexpected testCommandId value");
            var power = bytes.Count < 5 ? default : (sbyte)bytes.Array[bytes.Offset + 4];
            var onTime = bytes.Count < 9 ? default : bytes.GetUInt32(5, true);
            var offTime = bytes.Count < 13 ? default : bytes.GetUInt32(9, true);
            var channels = bytes.Count < 14 ? default : bytes.Array[bytes.Offset + 13];
            var channelArray = bytes.TakeRange(start: 14, end: 14 + lengthByte - 11).ToArray();
            if (channelArray.Length < lengthByte - 11)
                throw new ArgumentOutOfRangeException(nameof(channelArray), FormattableString.Invariant($"Bytes count is less than expected array length length - 11."));
    
            remainingBytes = bytes.Count > lengthByte + 3 ? bytes.Skip(lengthByte + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (lengthByte, power, onTime, offTime, channels, channelArray);
        }
    }
}
