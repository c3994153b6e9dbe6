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
    internal class RfStartCwTransmitTestV1Command
        : IRfStartCwTransmitTestV1Command
        , IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x13;
        public static byte SubcmdId { get; } = 0x0d;
        public static RfTestIds TestCommandId { get; } = RfTestIds.StartCwTransmitTest;
        public const int CapabilityBitIndex = 30;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = true;

        public RfStartCwTransmitTestV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
    
    
        /// <summary>Start CW transmit test</summary>
        public Task StartCwTransmitTestAsync(
            byte channel, // [range: (0 to 39)]
            uint onTime, // [range: (0 to 2147483647)]
            uint transmitDelay, // [range: (0 to 2147483647)]
            sbyte power)
        {
            var command = CreateCommand(channel, onTime, transmitDelay, power);
            _logger?.Debug($"Executing RfStartCwTransmitTestV1(channel: {channel}, onTime: {onTime}, transmitDelay: {transmitDelay}, power: {power})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>Creates an <see cref="IPiccoloCommand"/> for RfStartCwTransmitTestV1 command.</summary>
        public IPiccoloCommand<INullResponse> CreateCommand(
            byte channel, // [range: (0 to 39)]
            uint onTime, // [range: (0 to 2147483647)]
            uint transmitDelay, // [range: (0 to 2147483647)]
            sbyte power)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
    
            channel.ThrowIfOutOfBounds(nameof(channel), (byte)0, (byte)39);
            onTime.ThrowIfOutOfBounds(nameof(onTime), 0, 2147483647);
            transmitDelay.ThrowIfOutOfBounds(nameof(transmitDelay), 0, 2147483647);
            power.ThrowIfOutOfBounds(nameof(power), (sbyte)-20, (sbyte)6);
    
            _logger?.Debug($"Creating RfStartCwTransmitTestV1(channel: {channel}, onTime: {onTime}, transmitDelay: {transmitDelay}, power: {power})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(channel, onTime, transmitDelay, power), _isProgrammingLockRequired);
        }
    
        /// <summary>Converts into bytes from the provided parameters.</summary>
        public static IReadOnlyList<byte> ToBytes(
            byte channel,
            uint onTime,
            uint transmitDelay,
            sbyte power)
        {
            var data = new List<byte>
            {
                CmdId, // (byte)CmdId
                SubcmdId, // (byte)SubcmdId
            };
            var length = (byte)11;
            data.Add(length);
            data.AddRange(14.ToBigEndianBytes(1));
            data.AddRange(channel.ToBigEndianBytes(1));
            data.AddRange(onTime.ToBigEndianBytes(4));
            data.AddRange(transmitDelay.ToBigEndianBytes(4));
            data.Add((byte)power);
            return data;
        }

        /// <summary>Retrieves the parameters from the provided byte array.</summary>
        /// <returns>(byte Length, byte Channel, uint OnTime, uint TransmitDelay, sbyte Power)</returns>
        /// <exception cref="PiccoloProtocolCommandException">RfStartCwTransmitTestV1 command data was not long enough.</exception>
        public static (byte Length, byte Channel, uint OnTime, uint TransmitDelay, sbyte Power) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) // (byte)CmdId
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) // (byte)SubcmdId
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var lengthByte = bytes.Array[bytes.Offset + 2];
            if (bytes.Array[bytes.Offset + 3] != 14)
                throw new PiccoloProtocolCommandException("Unexpected testCommandId value");
            var channel = bytes.Count < 5 ? default : bytes.Array[bytes.Offset + 4];
            var onTime = bytes.Count < 9 ? default : bytes.GetUInt32(5, true);
            var transmitDelay = bytes.Count < 13 ? default : bytes.GetUInt32(9, true);
            var power = bytes.Count < 14 ? default : (sbyte)bytes.Array[bytes.Offset + 13];
    
            remainingBytes = bytes.Count > lengthByte + 3 ? bytes.Skip(lengthByte + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (lengthByte, channel, onTime, transmitDelay, power);
        }
    }
}
