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
    internal class RfStartE2eDataChannelTestV1Command
        : IRfStartE2eDataChannelTestV1Command
        , IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x13;
        public static byte SubcmdId { get; } = 0x0d;
        public static RfTestIds E2eTestId { get; } = RfTestIds.StartE2eDataChannelTest;
        public const int CapabilityBitIndex = 26;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = true;

        public RfStartE2eDataChannelTestV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
    
    
        /// <summary>Run data channel E2E test</summary>
        public Task StartE2eDataChannelTestAsync(
            ushort iterations,
            IReadOnlyList<byte> channelMap)
        {
            var command = CreateCommand(iterations, channelMap);
            _logger?.Debug($"Executing RfStartE2eDataChannelTestV1(iterations: {iterations}, channelMap: {channelMap.ToHexString(" ")})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>Creates an <see cref="IPiccoloCommand"/> for RfStartE2eDataChannelTestV1 command.</summary>
        public IPiccoloCommand<INullResponse> CreateCommand(
            ushort iterations,
            IReadOnlyList<byte> channelMap)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
    
            iterations.ThrowIfOutOfBounds(nameof(iterations), (ushort)1, (ushort)65535);
            channelMap.ThrowIfNull(nameof(channelMap));
            if (channelMap.Count != 5)
                throw new ArgumentOutOfRangeException(nameof(channelMap), FormattableString.Invariant($"Invalid data length of '{channelMap.Count}'. The buffer should have at least 5 byte(s) and at most 5 byte(s)."));
    
            _logger?.Debug($"Creating RfStartE2eDataChannelTestV1(iterations: {iterations}, channelMap: {channelMap.ToHexString(" ")})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(iterations, channelMap), _isProgrammingLockRequired);
        }
    
        /// <summary>Converts into bytes from the provided parameters.</summary>
        public static IReadOnlyList<byte> ToBytes(
            ushort iterations,
            IReadOnlyList<byte> channelMap)
        {
            var data = new List<byte>();
            data.Add(CmdId); // (byte)CmdId;
            data.Add(SubcmdId); // (byte)SubcmdId;
            var length = (byte)8;
            data.Add(length); // Length byte
            data.AddRange(2.ToBigEndianBytes(1)); // e2eTestId.ToBigEndianBytes(1)
            data.AddRange(iterations.ToBigEndianBytes(2)); // iterations.ToBigEndianBytes(2)
            if (channelMap.Count != 5)
                throw new ArgumentOutOfRangeException(nameof(channelMap), FormattableString.Invariant($"Invalid data length of '{channelMap.Count}'. The buffer should have at least 5 byte(s) and at most 5 byte(s)."));
            data.AddRange(channelMap); // channelMap: IReadOnlyList<byte>
            return data;
        }

        /// <summary>Retrieves the parameters from the provided byte array.</summary>
        /// <returns>(byte Length, ushort Iterations, IReadOnlyList&lt;byte&gt; ChannelMap)</returns>
        /// <exception cref="PiccoloProtocolCommandException">RfStartE2eDataChannelTestV1 command data was not long enough.</exception>
        public static (byte Length, ushort Iterations, IReadOnlyList<byte> ChannelMap) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) // (byte)CmdId
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) // (byte)SubcmdId
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var lengthByte = bytes.Array[bytes.Offset + 2];
            if (bytes.Array[bytes.Offset + 3] != 2)
                throw new PiccoloProtocolCommandException("Unexpected e2eTestId value");
            var iterations = bytes.Count < 6 ? default : bytes.GetUInt16(4, true);
            var channelMap = bytes.Count < 11 ? Array.Empty<byte>() : bytes.TakeRange(start: 6, end: 11).ToArray();
    
            remainingBytes = bytes.Count > lengthByte + 3 ? bytes.Skip(lengthByte + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (lengthByte, iterations, channelMap);
        }
    }
}
