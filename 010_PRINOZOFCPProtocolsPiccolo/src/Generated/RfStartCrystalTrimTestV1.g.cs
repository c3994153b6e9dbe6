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
    internal class RfStartCrystalTrimTestV1Command
        : IRfStartCrystalTrimTestV1Command
        , IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x13;
        public static byte SubcmdId { get; } = 0x0d;
        public static RfTestIds TestCommandId { get; } = RfTestIds.StartCrystalTrim;
        public const int CapabilityBitIndex = 32;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = true;

        public RfStartCrystalTrimTestV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
    
    
        /// <summary>Start crystal trim test</summary>
        public Task StartCrystalTrimTestAsync(bool trim)
        {
            var command = CreateCommand(trim);
            _logger?.Debug($"Executing RfStartCrystalTrimTestV1(trim: {trim})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>Creates an <see cref="IPiccoloCommand"/> for RfStartCrystalTrimTestV1 command.</summary>
        public IPiccoloCommand<INullResponse> CreateCommand(bool trim)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
    
            _logger?.Debug($"Creating RfStartCrystalTrimTestV1(trim: {trim})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(trim), _isProgrammingLockRequired);
        }
    
        /// <summary>Converts into bytes from the provided parameters.</summary>
        public static IReadOnlyList<byte> ToBytes(
            bool trim)
        {
            var data = new List<byte>
            {
                CmdId, // (byte)CmdId
                SubcmdId, // (byte)SubcmdId
            };
            var length = (byte)2;
            data.Add(length);
            data.AddRange(CapabilityBitIndex.ToBigEndianBytes(1));
            data.Add(trim ? (byte)0x01 : (byte)0x00);
            return data;
        }

        /// <summary>Retrieves the parameters from the provided byte array.</summary>
        /// <returns>bool Trim</returns>
        /// <exception cref="PiccoloProtocolCommandException">RfStartCrystalTrimTestV1 command data was not long enough.</exception>
        public static bool FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) // (byte)CmdId
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) // (byte)SubcmdId
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var lengthByte = bytes.Array[bytes.Offset + 2];
            if (bytes.Array[bytes.Offset + 3] != CapabilityBitIndex)
                throw new PiccoloProtocolCommandException("Unexpected testCommandId value");
            var trim = bytes.Count < 5 ? default : (bytes.Array[bytes.Offset + 4] & 0x01) != 0;
    
            remainingBytes = bytes.Count > lengthByte + 3 ? bytes.Skip(lengthByte + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return trim;
        }
    }
}
