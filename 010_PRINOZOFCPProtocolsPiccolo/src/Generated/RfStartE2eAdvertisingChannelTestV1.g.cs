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
    internal class RfStartE2eAdvertisingChannelTestV1Command
        : IRfStartE2eAdvertisingChannelTestV1Command
        , IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x13;
        public static byte SubcmdId { get; } = 0x0d;
        public static RfTestIds E2eTestId { get; } = RfTestIds.StartE2eAdvertisingChannelTest;
        public const int CapabilityBitIndex = 25;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = true;

        public RfStartE2eAdvertisingChannelTestV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
    
    
        /// <summary>Run advertising channel E2E test</summary>
        public Task StartE2eAdvertisingChannelTestAsync(ushort iterations)
        {
            var command = CreateCommand(iterations);
            _logger?.Debug($"Executing RfStartE2eAdvertisingChannelTestV1(iterations: {iterations})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>Creates an <see cref="IPiccoloCommand"/> for RfStartE2eAdvertisingChannelTestV1 command.</summary>
        public IPiccoloCommand<INullResponse> CreateCommand(ushort iterations)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
    
            iterations.ThrowIfOutOfBounds(nameof(iterations), (ushort)1, (ushort)65535);
    
            _logger?.Debug($"Creating RfStartE2eAdvertisingChannelTestV1(iterations: {iterations})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(iterations), _isProgrammingLockRequired);
        }
    
        /// <summary>Converts into bytes from the provided parameters.</summary>
        public static IReadOnlyList<byte> ToBytes(
            ushort iterations)
        {
            var data = new List<byte>
            {
                CmdId, // (byte)CmdId
                SubcmdId, // (byte)SubcmdId
            };
            var length = (byte)3;
            data.Add(length);
            data.AddRange(1.ToBigEndianBytes(1));
            data.AddRange(iterations.ToBigEndianBytes(2));
            return data;
        }

        /// <summary>Retrieves the parameters from the provided byte array.</summary>
        /// <returns>ushort Iterations</returns>
        /// <exception cref="PiccoloProtocolCommandException">RfStartE2eAdvertisingChannelTestV1 command data was not long enough.</exception>
        public static ushort FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) // (byte)CmdId
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) // (byte)SubcmdId
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var lengthByte = bytes.Array[bytes.Offset + 2];
            if (bytes.Array[bytes.Offset + 3] != 1)
                throw new PiccoloProtocolCommandException("Unexpected e2eTestId value");
            var iterations = bytes.Count < 6 ? default : bytes.GetUInt16(4, true);
    
            remainingBytes = bytes.Count > lengthByte + 3 ? bytes.Skip(lengthByte + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return iterations;
        }
    }
}
